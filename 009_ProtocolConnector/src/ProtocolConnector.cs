/*
 * Runs a messaging connector plugin that picks a paging protocol (SNPP, TAP, UCP or ESPA444) and a
 * transport (IP server, IP client or serial) from its XML configuration and drives it from one
 * polling loop. Run loads the configuration, then repeatedly calls StateMachine, which builds the
 * connection line on first need, copies its status changes to the host and drains its outgoing
 * messages, events and trace lines. StateMachine also consumes message-out results and incoming
 * messages from the host to update statistics, optional HTTP callbacks and the ESPA result
 * database. The connectionLine, connectorConfiguration, database and statistics fields are shared
 * by these methods, and the line can only be built after LoadConfiguration has filled in the
 * configuration and database.
 */
using System;
using System.Data;
using System.Text;
using System.Collections;
using System.IO;
using Weldador;
using static Weldador.PluginThread;

namespace ProtocolConnector
{
	/// <summary>
	/// Host-side plugin thread for one configured connector; every piece of work happens on the
	/// thread that calls Run, so the fields below need no locking among these methods.
	/// </summary>
	public class ProtocolConnector : Weldador.ConnectorPluginThread
	{
		string connectorId = "";
		string connectorName = "";
		string connectorStatus = "";
		PluginData.Connector connectorConfiguration = new PluginData.Connector();
		PluginData.ConnectorStatistics statistics = new PluginData.ConnectorStatistics();
		/// <summary>
		/// Last status seen from the connection line; StateMachine compares against it so the host
		/// is only told when the active flag or status text actually changes.
		/// </summary>
		ConnectorStatusInfo oldConnectorStatus = new ConnectorStatusInfo();
		string pluginDataPath = "";
		Database database;
		HTTPCallbacks httpCallbacks;
		public MessageOutInfo messageOut;
		/// <summary>
		/// Stays null until StateMachine builds it from the configuration, and is set back to null
		/// on shutdown; most helpers check for null before using it.
		/// </summary>
		ILineInterface connectionLine;
		DateTime sendStartTime = DateTime.Now;
		DateTime lastGeneratedMessages = DateTime.Now - new TimeSpan(0, 10, 0);
		TimeSpan callInterval = new TimeSpan(0, 1, 0);
		TimeSpan sendTimeout = new TimeSpan(0, 4, 0);

		DateTime lastConnectionCheck = DateTime.Now;

		/// <summary>
		/// Reads name, raw configuration XML, data path, log folder and application name from the
		/// host's hashtable, with empty string as the default for each, then restores saved
		/// statistics.
		/// </summary>
		public ProtocolConnector(
			string connectorId,
			Hashtable configuration) : base(connectorId, "", configuration)
		{
			ConcurrentCalls = 50;
			MessageOutResultCapacity = 2147483647;

			this.connectorId = connectorId;
			connectorName = GetHashtableValue(configuration, "ConnectorName", "");
			// moduleName is what appears in the started/stopped log texts and is handed to each
			// protocol object.
			moduleName = connectorName;
			Configuration = GetHashtableValue(configuration, "Configuration", "");
			pluginDataPath = GetHashtableValue(configuration, "pluginDataPath", "");
			string weldadorLogPath = GetHashtableValue(configuration, "LogFolderPath", "");
			GlobalOptions.applicationName = GetHashtableValue(configuration, "ApplicationName", "");
			// The trace folder is only overridden when the host supplied a path, so an empty value
			// keeps the base class's folder.
			if (weldadorLogPath != "")
			{
				TraceLogFolderPath = weldadorLogPath;
			}

			if (!connectorConfiguration.connectorInfo.enableHttpCallBacks)
			{
				GlobalOptions.httpCallbacksEnabled = false;
			}

			httpCallbacks = new HTTPCallbacks(
				GlobalOptions.httpCallBacksWebPage,
				GlobalOptions.httpCallBacksUsePostMethod,
				GlobalOptions.httpCallBacksUseMinimalClient,
				GlobalOptions.httpCallBacksTimeout);

			LoadStatistics(configuration);
		}

		/// <summary>
		/// Thread body: Start, configure, loop until Stopping, then shut down in order and report
		/// Stopped.
		/// </summary>
		public void Run()
		{
			Start();

			try
			{
				// LoadConfiguration catches and logs its own errors, so a bad configuration still
				// lets the loop start; StateMachine simply finds no usable protocol and leaves
				// connectionLine null.
				LoadConfiguration();
				UpdateStatus("Status", "Initializing");
				PostEventLog(DateTime.Now, EventInformation, "Connector \"" + moduleName + "\" started.", "");
				if (TraceLogEnabled)
				{
					SaveTraceLogLine(DateTime.Now, TraceLogType.General, "Connector \"" + moduleName + "\" started.");
				}
			}
			catch (Exception ex)
			{
				PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
			}

			// Input from the host is accepted only once configuration has been attempted, so
			// nothing queues before the database and settings exist.
			AcceptMessageIn = true;
			AcceptMessageOutResult = true;

			int threadSleepTime;

			while (!Stopping)
			{
				try
				{
					// Host messages are handled first so a configuration or global-options change
					// flagged by them is seen by StateMachine in the same pass.
					HandleMessageListFromHost();
					StateMachine();

					// When the host asks to clear statistics, the zeroed values are posted at once
					// and the flag is reset so the clear happens once per request.
					if (ClearStatistics)
					{
						statistics = PluginData.ClearStatistics(statistics);
						PostStatistics(PluginData.SetStatisticsToXml(statistics));
						ClearStatistics = false;
					}
				}
				catch (Exception ex)
				{
					PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
				}

				// The loop sleeps 250 ms unless the line advises a positive time, which is clamped
				// to 10..250 ms: an advice of 5 gives 10, 400 gives 250, 0 or less keeps 250.
				threadSleepTime = 250;
				if (connectionLine != null)
				{
					if (connectionLine.AdvisedSleepTime > 0)
					{
						threadSleepTime = connectionLine.AdvisedSleepTime;
						if (threadSleepTime < 10)
						{
							threadSleepTime = 10;
						}
						if (threadSleepTime > 250)
						{
							threadSleepTime = 250;
						}
					}
				}
				System.Threading.Thread.Sleep(threadSleepTime);
			}

			try
			{
				// Shutdown: stop accepting input first, report inactive, post final statistics,
				// then close the line.
				AcceptMessageIn = false;
				AcceptMessageOutResult = false;
				UpdateStatus(false, false, false, "Initializing");
				PostStatistics(PluginData.SetStatisticsToXml(statistics));
				if (connectionLine != null)
				{
					connectionLine.Close();
					// After Close, the line is drained once more so messages, events and trace
					// lines it produced up to closing still reach the host before the reference is
					// dropped.
					CheckMessageOutList();
					CheckEventlog();
					CheckTracelog();
					connectionLine = null;
				}
				PostEventLog(DateTime.Now, EventInformation, "Connector \"" + moduleName + "\" stopped.", "");
				if (TraceLogEnabled)
				{
					SaveTraceLogLine(DateTime.Now, TraceLogType.General, "Connector \"" + moduleName + "\" stopped.");
				}
			}
			catch (Exception ex)
			{
				PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
			}

			// SetStopped comes before the final status update, so the Stopped status is the last
			// thing the host sees.
			SetStopped();
			UpdateStatus("Status", "Stopped");
		}

		/// <summary>
		/// Parses the configuration XML, applies send/receive switches and batch size, picks the
		/// status text, and opens the per-connector SQLite database; any error is logged and leaves
		/// earlier values in place.
		/// </summary>
		void LoadConfiguration()
		{
			try
			{
				connectorConfiguration = PluginData.GetConnectorConfigurationFromXml(Configuration);

				SendEnabled = connectorConfiguration.sendEnabled;
				ReceiveEnabled = connectorConfiguration.receiveEnabled;
				// The configured maximum batch size replaces the 50 concurrent calls set in the
				// constructor.
				ConcurrentCalls = connectorConfiguration.connectorInfo.maximumBatchSize;

				// Status text follows the two switches: both on gives SendReceiveReady, only one
				// gives SendReady or ReceiveReady, neither gives NotActive.
				if (SendEnabled && ReceiveEnabled)
				{
					connectorStatus = Resources.GetString("Status.SendReceiveReady");
				}
				else if (SendEnabled)
				{
					connectorStatus = Resources.GetString("Status.SendReady");
				}
				else if (ReceiveEnabled)
				{
					connectorStatus = Resources.GetString("Status.ReceiveReady");
				}
				else
				{
					connectorStatus = Resources.GetString("Status.NotActive");
				}

				// Each connector gets its own folder, e.g. data path D and connector id 7 give
				// D/Connector.7/ProtocolConnector.sqlite; CreateDirectory does nothing if the
				// folder already exists.
				string databasePath = Path.Combine(pluginDataPath, "Connector." + connectorId);
				Directory.CreateDirectory(databasePath);
				databasePath = Path.Combine(databasePath, "ProtocolConnector.sqlite");

				database = new Database(databasePath);
			}
			catch (Exception ex)
			{
				PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
			}
		}

		/// <summary>
		/// Restores statistics saved by the host; if the XML is missing or cannot be parsed the
		/// empty catch keeps the freshly constructed statistics.
		/// </summary>
		void LoadStatistics(Hashtable message)
		{
			try
			{
				statistics = PluginData.GetStatisticsFromXml(GetHashtableValue(message, "Statistics", ""));
			}
			catch
			{
			}
		}

		/// <summary>
		/// One pass of connector work: reconfigure if asked, build the line if absent, mirror its
		/// status, let it run, drain its output, then consume results and incoming messages and
		/// post statistics if anything moved.
		/// </summary>
		void StateMachine()
		{
			bool sendSomething = false;
			bool receiveSomething = false;
			bool updateStatistics = false;
			ConnectionProperties connection;
			ConnectorStatusInfo status;
			MessageOutResultInfo messageOutResult;
			MessageInInfo messageIn;
			Database.MessageOutResultRecord messageOutResultForDatabase;
			// Created once per pass and never cleared inside it, so each database update below
			// passes every ESPA result gathered so far in this pass.
			ArrayList messageOutResultListForDatabase = new ArrayList();

			if (ConfigurationChanged)
			{
				LoadConfiguration();
				UpdateStatus(true, SendEnabled, ReceiveEnabled, connectorStatus);
			}

			if (GlobalOptionsChanged)
			{
				if (!connectorConfiguration.connectorInfo.enableHttpCallBacks)
				{
					GlobalOptions.httpCallbacksEnabled = false;
				}
				connectionLine.ReloadGlobalOptions();
			}

			// Protocol and transport pairs built here: SNPP always uses an IP server; TAP and UCP
			// use IP server, IP client, or serial for any other connection type; ESPA444 uses IP
			// client or otherwise serial. An unlisted protocol type leaves the line null and the
			// build is retried next pass.
			if (connectionLine == null)
			{
				switch (connectorConfiguration.connectorInfo.protocolType)
				{
					case PluginData.ProtocolType.SNPP:
						connection = new ConnectionProperties();
						connection.connectionString = connectorConfiguration.connectorInfo.ipServerConnectionString;
						connectionLine = new IpServerConnection(
							connection,
							new SnppProtocol(connectorConfiguration.connectorInfo, database, moduleName, GlobalOptions));
						break;
					case PluginData.ProtocolType.TAP:
						connection = new ConnectionProperties();
						if (connectorConfiguration.connectorInfo.connectionType == PluginData.ConnectionType.IPServer)
						{
							connection.connectionString = connectorConfiguration.connectorInfo.ipServerConnectionString;
							connectionLine = new IpServerConnection(
								connection,
								new TapProtocol(connectorConfiguration.connectorInfo, database, moduleName, GlobalOptions));
						}
						else if (connectorConfiguration.connectorInfo.connectionType == PluginData.ConnectionType.IPClient)
						{
							connection.connectionString = connectorConfiguration.connectorInfo.ipClientConnectionString;
							connectionLine = new IpClientConnection(
								connection,
								new TapProtocol(connectorConfiguration.connectorInfo, database, moduleName, GlobalOptions));
						}
						else
						{
							connection.connectionString = connectorConfiguration.connectorInfo.serialPortConnectionString;
							connectionLine = new SerialConnection(
								connection,
								new TapProtocol(connectorConfiguration.connectorInfo, database, moduleName, GlobalOptions));
						}
						break;
					case PluginData.ProtocolType.UCP:
						connection = new ConnectionProperties();
						if (connectorConfiguration.connectorInfo.connectionType == PluginData.ConnectionType.IPServer)
						{
							connection.connectionString = connectorConfiguration.connectorInfo.ipServerConnectionString;
							connectionLine = new IpServerConnection(
								connection,
								new UcpProtocol(connectorConfiguration.connectorInfo, database, moduleName, GlobalOptions));
						}
						else if (connectorConfiguration.connectorInfo.connectionType == PluginData.ConnectionType.IPClient)
						{
							connection.connectionString = connectorConfiguration.connectorInfo.ipClientConnectionString;
							connectionLine = new IpClientConnection(
								connection,
								new UcpProtocol(connectorConfiguration.connectorInfo, database, moduleName, GlobalOptions));
						}
						else
						{
							connection.connectionString = connectorConfiguration.connectorInfo.serialPortConnectionString;
							connectionLine = new SerialConnection(
								connection,
								new UcpProtocol(connectorConfiguration.connectorInfo, database, moduleName, GlobalOptions));
						}
						break;
					case PluginData.ProtocolType.ESPA444:
						connection = new ConnectionProperties();
						if (connectorConfiguration.connectorInfo.connectionType == PluginData.ConnectionType.IPClient)
						{
							connection.connectionString = connectorConfiguration.connectorInfo.ipClientConnectionString;
							connectionLine = new IpClientConnection(
								connection,
								new Espa444Protocol(connectorConfiguration.connectorInfo, database, moduleName, GlobalOptions));
						}
						else
						{
							connection.connectionString = connectorConfiguration.connectorInfo.serialPortConnectionString;
							connectionLine = new SerialConnection(
								connection,
								new Espa444Protocol(connectorConfiguration.connectorInfo, database, moduleName, GlobalOptions));
						}
						break;
				}
			}

			if (connectionLine != null)
			{
				// The status is read before the line's own StateMachine runs, so a change made
				// during this pass is reported on the next one.
				status = connectionLine.GetConnectorStatus();
				if (status.active != oldConnectorStatus.active || status.statusMessage != oldConnectorStatus.statusMessage)
				{
					// connectTime records when the line became active and is cleared when it
					// drops, so it is only non-empty while connected.
					if (status.active != oldConnectorStatus.active)
					{
						if (status.active)
						{
							statistics.connectTime = DateTime.Now.ToString(GlobalOptions.dateTimeFormat);
						}
						else
						{
							statistics.connectTime = "";
						}
					}

					// An empty status message from the line falls back to the
					// configuration-derived text chosen in LoadConfiguration.
					if (status.statusMessage == "")
					{
						UpdateStatus(status.active, SendEnabled, ReceiveEnabled, connectorStatus);
					}
					else
					{
						UpdateStatus(status.active, SendEnabled, ReceiveEnabled, status.statusMessage);
					}
					oldConnectorStatus.active = status.active;
					oldConnectorStatus.statusMessage = status.statusMessage;
					updateStatistics = true;
				}

				// The line runs its own protocol step first; the three drains after it forward
				// whatever that step produced.
				connectionLine.StateMachine();
				CheckMessageOutList();
				CheckEventlog();
				CheckTracelog();
			}

			// Drains every queued message-out result; each one marks the pass as having sent
			// something, even updates that do not change the counters.
			messageOutResult = GetMessageOutResult();
			while (messageOutResult != null)
			{
				// HTTP message-log callbacks are sent only when both global switches are on; a
				// first result uses the new-log callback and an update uses the update callback.
				if (GlobalOptions.httpCallbacksEnabled && GlobalOptions.httpCallBacksPostMessageLog)
				{
					if (!messageOutResult.update)
					{
						httpCallbacks.SendMessageLogCallback(moduleName, messageOutResult.userId, messageOutResult, true, true);
					}
					else
					{
						httpCallbacks.SendMessageLogUpdateCallback(moduleName, messageOutResult, true, true);
					}
					// Callback details are written to the line's trace so they appear in the
					// communication log alongside the protocol traffic.
					if (messageOutResult.httpCallbackInfo != "")
					{
						connectionLine.AddTraceLog(CommunicationType.Information, "", messageOutResult.httpCallbackInfo);
						connectionLine.AddTraceLog(CommunicationType.Information, "", "    query:  " + messageOutResult.httpCallbackQuery);
						connectionLine.AddTraceLog(CommunicationType.Information, "", "    result: " + messageOutResult.httpCallbackResult);
					}
				}

				sendSomething = true;
				// Only first results are counted; a status code of 200 to 299 counts as sent, e.g.
				// 250 is sent and 404 is failed. A non-numeric code makes Convert.ToInt64 throw,
				// and the exception reaches the catch in Run.
				if (!messageOutResult.update)
				{
					if (System.Convert.ToInt64(messageOutResult.statusCode) >= 200 && System.Convert.ToInt64(messageOutResult.statusCode) <= 299)
					{
						statistics.sentMessages++;
					}
					else
					{
						statistics.failedMessages++;
					}
				}
				// For ESPA444 in either positive response mode, the result is stored in the
				// database keyed by message GUID with the ESPA details carried in userInfo; a
				// database error is logged and the drain continues.
				if (connectorConfiguration.connectorInfo.protocolType == PluginData.ProtocolType.ESPA444)
				{
					if (connectorConfiguration.connectorInfo.espaStatusResponseMode == PluginData.ESPAStatusResponseMode.PositiveWhenSent ||
						connectorConfiguration.connectorInfo.espaStatusResponseMode == PluginData.ESPAStatusResponseMode.PositiveWhenReceived)
					{
						try
						{
							messageOutResultForDatabase = new Database.MessageOutResultRecord();
							messageOutResultForDatabase.espaMessageDetails = messageOutResult.userInfo;
							messageOutResultForDatabase.messageId = messageOutResult.messageGuid;
							messageOutResultForDatabase.statusCode = messageOutResult.statusCode;
							messageOutResultForDatabase.statusText = messageOutResult.statusText;
							messageOutResultForDatabase.errorCode = messageOutResult.errorCode;
							messageOutResultForDatabase.errorText = messageOutResult.errorText;
							messageOutResultListForDatabase.Add(messageOutResultForDatabase);
							database.UpdateMessageOutResultRecordList(messageOutResultListForDatabase);
						}
						catch (Exception ex)
						{
							PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
						}
					}
				}
				messageOutResult = GetMessageOutResult();
			}

			// Incoming messages are only counted here; nothing else is done with their contents.
			messageIn = GetMessageIn();
			while (messageIn != null)
			{
				receiveSomething = true;
				statistics.receivedMessages++;
				messageIn = GetMessageIn();
			}

			// Statistics are posted only when a result, an incoming message or a status change
			// occurred, so idle passes cause no traffic to the host.
			if (sendSomething || receiveSomething || updateStatistics)
			{
				PostStatistics(PluginData.SetStatisticsToXml(statistics));
			}
		}

		/// <summary>
		/// Takes the line's pending outgoing messages and posts each to the host; a null list means
		/// nothing is pending.
		/// </summary>
		void CheckMessageOutList()
		{
			messageOutList = connectionLine.GetMessageOutList();
			if (messageOutList != null)
			{
				foreach (MessageOutInfo mui in messageOutList)
				{
					PostMessageOut(mui);
				}
			}
		}

		/// <summary>
		/// Forwards every event collected by the protocol to the host log, always with error level,
		/// keeping each event's own time and trace.
		/// </summary>
		void CheckEventlog()
		{
			ArrayList protocolEventList = null;
			try
			{
				if (connectionLine != null)
				{
					protocolEventList = connectionLine.GetEventList();
				}

				if (protocolEventList != null)
				{
					foreach (ProtocolEvent pe in protocolEventList)
					{
						PostEventLog(pe.eventTime, EventError, pe.eventString, pe.eventTrace);
					}
				}
			}
			catch (Exception ex)
			{
				PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
			}
		}

		/// <summary>
		/// Pulls the line's communication trace and, when file logging is on, writes each entry
		/// with control bytes shown as readable tags; the list is still taken from the line when
		/// logging is off, so those entries are dropped.
		/// </summary>
		void CheckTracelog()
		{
			ArrayList communicationLines = null;
			try
			{
				if (connectionLine != null)
				{
					communicationLines = connectionLine.GetTraceLogList();
				}

				if (connectorConfiguration.connectorInfo.logCommunicationToFile && communicationLines != null)
				{
					StringBuilder communicationLine;

					foreach (CommunicationLine cl in communicationLines)
					{
						communicationLine = new StringBuilder();
						// Entries that carry an ip number get it in brackets in front, so traffic
						// from several peers on one server line can be told apart.
						if (cl.ipNumber != "")
						{
							communicationLine.Append("[" + cl.ipNumber + "] ");
						}
						char[] ca = cl.communicationLog.ToCharArray();
						for (int i = 0; i < ca.Length; i++)
						{
							char a = ca[i];
							switch (a)
							{
								case '\0':
									communicationLine.Append("<null>");
									break;
								case '\x01':
									communicationLine.Append("<soh>");
									break;
								case '\x02':
									communicationLine.Append("<stx>");
									break;
								case '\x03':
									communicationLine.Append("<etx>");
									break;
								case '\x04':
									communicationLine.Append("<eot>");
									break;
								case '\x05':
									communicationLine.Append("<enq>");
									break;
								case '\x06':
									communicationLine.Append("<ack>");
									break;
								case '\x07':
									communicationLine.Append("<bel>");
									break;
								case '\x08':
									communicationLine.Append("<bs>");
									break;
								case '\x09':
									communicationLine.Append("<tab>");
									break;
								case '\x0A':
									communicationLine.Append("<lf>");
									break;
								case '\x0B':
									communicationLine.Append("<vt>");
									break;
								case '\x0C':
									communicationLine.Append("<ff>");
									break;
								case '\x0D':
									communicationLine.Append("<cr>");
									break;
								case '\x0E':
									communicationLine.Append("<so>");
									break;
								case '\x0F':
									communicationLine.Append("<si>");
									break;
								case '\x10':
									communicationLine.Append("<dle>");
									break;
								case '\x11':
									communicationLine.Append("<dc1>");
									break;
								case '\x12':
									communicationLine.Append("<dc2>");
									break;
								case '\x13':
									communicationLine.Append("<dc3>");
									break;
								case '\x14':
									communicationLine.Append("<dc4>");
									break;
								case '\x15':
									communicationLine.Append("<nack>");
									break;
								case '\x16':
									communicationLine.Append("<syn>");
									break;
								case '\x17':
									communicationLine.Append("<etb>");
									break;
								case '\x18':
									communicationLine.Append("<can>");
									break;
								case '\x19':
									communicationLine.Append("<em>");
									break;
								case '\x1A':
									communicationLine.Append("<sub>");
									break;
								case '\x1B':
									communicationLine.Append("<esc>");
									break;
								case '\x1C':
									communicationLine.Append("<fs>");
									break;
								case '\x1D':
									communicationLine.Append("<gs>");
									break;
								case '\x1E':
									communicationLine.Append("<rs>");
									break;
								case '\x1F':
									communicationLine.Append("<us>");
									break;
								case '\x7F':
									communicationLine.Append("<del>");
									break;
								default:
									// Characters 128 to 255 are shown as two-digit hex, e.g. a
									// char of value 233 becomes <0xE9>; characters above 255 and
									// ordinary printable ones are copied unchanged.
									if (a > 127 && a <= 255)
									{
										communicationLine.Append("<0x" + System.Convert.ToByte(a).ToString("X2") + ">");
									}
									else
									{
										communicationLine.Append(a);
									}
									break;
							}
						}
						// Send and Receive entries keep their direction in the trace file; any
						// other communication type is written as General.
						switch (cl.communicationType)
						{
							case CommunicationType.Send:
								SaveTraceLogLine(cl.logTime, TraceLogType.Send, communicationLine.ToString());
								break;
							case CommunicationType.Receive:
								SaveTraceLogLine(cl.logTime, TraceLogType.Receive, communicationLine.ToString());
								break;
							default:
								SaveTraceLogLine(cl.logTime, TraceLogType.General, communicationLine.ToString());
								break;
						}

					}
				}
			}
			catch (Exception ex)
			{
				PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
			}
		}

	}
}
