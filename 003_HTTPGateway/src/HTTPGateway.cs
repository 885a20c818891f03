/*
 * Runs one gateway plugin thread that takes outgoing messages from the plugin host one at a time.
 * Each message is either sent directly through an HTTPClient built from the configuration (generic
 * mode) or handed to a loaded script through ScriptingClient, which reports back by raising
 * packets into PostMessagePacket. Run loads the configuration and sets up the chosen mode. It then
 * loops over HandleMessageListFromHost and StateMachine, cleans up timeouts and forwards event and
 * trace records until Stopping. Incoming messages pass through HandleMessageIn, which buffers
 * multipart pieces in a PartialMessageDatabase and may check each message with an HTTP callback
 * before posting it.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using Weldador;
using WeldadorMessageServer;

namespace HTTPGateway
{
	/// <summary>
	/// Implements IScriptHost so the scripting client can deliver packets back through
	/// PostMessagePacket. The fields below are shared between the Run loop, StateMachine and those
	/// packet handlers.
	/// </summary>
	public class HTTPGateway : GatewayPluginThread, IScriptHost
	{
		/// <summary>
		/// Only created by LoadConfiguration for scripted gateways. It stays null in generic mode
		/// or when opening fails, which is why Run checks for null before reading a script from it.
		/// </summary>
		private Database database;
		/// <summary>
		/// Client for the optional message_in callback used by HandleMessageIn. StateMachine
		/// refreshes its settings when the global options change.
		/// </summary>
		private HTTPCallbacks httpCallbacks;
		// For scripted http gateways we need to use the update methods with these vars
		private bool scriptHasErrors;
		// Pause/Resume scripted http gateways
		private bool isQuietHour;
		private string gatewayId = "";
		private string gatewayName = "";
		/// <summary>
		/// Some paths store a resource key such as Status.SendReady here and others store the text
		/// returned by Resources.GetString. StateMachine passes whatever it holds straight to
		/// UpdateStatus after a configuration reload.
		/// </summary>
		private string gatewayStatus = "";
		/// <summary>
		/// Starts as an empty object so its fields can be read even if LoadConfiguration fails. It
		/// is replaced wholesale on each successful configuration parse.
		/// </summary>
		private PluginData.Gateway gatewayConfiguration = new PluginData.Gateway();
		/// <summary>
		/// Counters, credits and the last message id. LoadStatistics replaces this object with the
		/// host's saved Statistics entry when that parses, and PostStatistics sends it back as XML
		/// after changes.
		/// </summary>
		private PluginData.GatewayStatistics statistics = new PluginData.GatewayStatistics();
		private string installationPath = "";
		private string pluginDataPath = "";
		/// <summary>
		/// Full path of PluginInterface.dll next to the entry assembly; it is passed to
		/// ScriptingClient.LoadScript.
		/// </summary>
		private string scriptInterfaceFileName = "";
		private ScriptingClient scriptingClient;
		/// <summary>
		/// Start of the current two-minute cleanup interval in the Run loop; it is reset after each
		/// cleanup pass.
		/// </summary>
		private DateTime lastCleanupTime = DateTime.Now;
		/// <summary>
		/// Two minutes measured from a message's sendStartTime, after which CleanupTimedOutMessage
		/// fails it.
		/// </summary>
		private TimeSpan sendActivityTimeout = new TimeSpan(0, 2, 0);
		/// <summary>
		/// One hour; stored parts of incoming messages older than this are released incomplete by
		/// CleanupTimedOutMessageInParts.
		/// </summary>
		private TimeSpan smsInPartsTimeout = new TimeSpan(1, 0, 0);
		private string infoDatabaseName = "";
		/// <summary>
		/// SQLite store under the gateway's data folder. It holds parts of multipart incoming
		/// messages until they are complete or time out, and Run closes it during shutdown.
		/// </summary>
		private PartialMessageDatabase messageDatabase;
		/// <summary>
		/// The single outgoing message in flight, or null. StateMachine only takes a new message
		/// from the host while this is null, so one message is handled at a time. The result,
		/// timeout and cleanup paths set it back to null.
		/// </summary>
		private MessageOutInfo messageOut;
		/// <summary>
		/// Set when a message is handed to the script. StateMachine fails the in-flight message
		/// once scriptingSendTimeout (two minutes) has passed from this time.
		/// </summary>
		private DateTime lastScriptingSendMessageTime = DateTime.Now;
		private TimeSpan scriptingSendTimeout = new TimeSpan(0, 2, 0);
		private TimeSpan callInterval = new TimeSpan(0, 1, 0);
		/// <summary>
		/// Parsed quiet hour ranges; starts empty and is filled by LoadConfiguration.
		/// </summary>
		private string[] quietHoursList = new string[0];

		/// <summary>
		/// Reads the plugin settings from the host's hashtable and prepares paths, the HTTP
		/// callback client, the partial message database and the scripting client. It also restores
		/// saved statistics; no message handling starts until Run is called.
		/// </summary>
		public HTTPGateway(
			string gatewayId, 
			Hashtable configuration
			) :
			base(gatewayId, "", configuration)
		{
			// DefaultConnectionLimit is process-wide, so this raises the concurrent connection
			// limit per endpoint to 500 for every ServicePoint in the process, not just this
			// gateway.
			System.Net.ServicePointManager.DefaultConnectionLimit = 500;

			// Set the maximum number of concurrent outgoing message
			this.ConcurrentCalls = 50;

			this.gatewayId = gatewayId;

			this.gatewayName = GetHashtableValue(configuration, "GatewayName", "");
			// moduleName is the name used in this gateway's event log and trace texts.
			this.moduleName = gatewayName;

			// GatewayConfiguration returns gatewayname, username, password, url and parameters as an XML string.
			this.Configuration = GetHashtableValue(configuration, "Configuration", "");

			string logFolderPath = GetHashtableValue(configuration, "LogFolderPath", "");
			this.installationPath = GetHashtableValue(configuration, "InstallationPath", "");
			this.pluginDataPath = GetHashtableValue(configuration, "pluginDataPath", "");
			// An empty LogFolderPath leaves the base class's trace log folder as it was.
			if (logFolderPath != "")
			{
				this.TraceLogFolderPath = logFolderPath;
			}
			// The scripting interface assembly is looked up next to the host executable, not in
			// the installation path.
			this.scriptInterfaceFileName = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
			this.scriptInterfaceFileName = Path.Combine(scriptInterfaceFileName, "PluginInterface.dll");

			// InfoDatabase with standard SMS Server message types
			this.infoDatabaseName = Path.Combine(this.installationPath, "InfoDatabase.sqlite");

			// Create the HTTP callback client component
			this.httpCallbacks = new Weldador.HTTPCallbacks(
				ThreadBase.GlobalOptions.httpCallBacksWebPage,
				ThreadBase.GlobalOptions.httpCallBacksUsePostMethod,
				ThreadBase.GlobalOptions.httpCallBacksUseMinimalClient,
				ThreadBase.GlobalOptions.httpCallBacksTimeout
				);

			// Create partial message database
			string messageExchangeDatabaseName = Path.Combine(this.pluginDataPath, "Gateway." + this.gatewayId);
			// CreateDirectory succeeds when the folder already exists. Restarts therefore reuse
			// the same per-gateway folder, which also holds HTTPGateway.sqlite and is given to the
			// script as DataFolder.
			Directory.CreateDirectory(messageExchangeDatabaseName);
			messageExchangeDatabaseName = Path.Combine(messageExchangeDatabaseName, "MessageExchange.sqlite");
			this.messageDatabase = new PartialMessageDatabase(messageExchangeDatabaseName);

			this.scriptingClient = new ScriptingClient();
			// Runs last so the configuration hashtable is read in full before statistics are
			// restored; a parse failure keeps the empty statistics object.
			LoadStatistics(configuration);
		}
		
		/// <summary>
		/// Thread body. It calls Start, loads the configuration and sets up the mode, then polls
		/// until Stopping. On shutdown it fails pending messages, closes the partial message
		/// database and posts final statistics before SetStopped.
		/// </summary>
		public void Run()
		{
			Dictionary<string, string> scriptParameters = new Dictionary<string, string>();

			Start();

			// LoadConfiguration catches its own errors, so this block mostly guards the status and
			// log calls. The loop below runs even if the configuration could not be parsed.
			try
			{
				LoadConfiguration();

				UpdateStatus("Status", Resources.GetString("Status.Initializing"));

				PostEventLog(DateTime.Now, EventInformation, "HTTP Gateway \"" + moduleName + "\" started.", "");
				if (TraceLogEnabled)
				{
					SaveTraceLogLine(DateTime.Now, TraceLogType.General, "HTTP Gateway \"" + moduleName + "\" started.");
				}
			}
			catch (Exception e)
			{
				PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
			}

			// Generic mode accepts outgoing messages and status requests but never receives.
			// ReceiveEnabled is forced to false even if the configuration enabled it, so the
			// status ends up as either SendReady or NotActive.
			if (gatewayConfiguration.gatewayInfo.useGenericHTTPGateway)
			{
				AcceptMessageOut = true;
				AcceptStatusUpdateRequest = true;
				ReceiveEnabled = false;
				if (SendEnabled && ReceiveEnabled)
				{
					gatewayStatus = "Status.SendReceiveReady";
				}
				else if (SendEnabled)
				{
					gatewayStatus = "Status.SendReady";
				}
				else if (ReceiveEnabled)
				{
					gatewayStatus = "Status.ReceiveReady";
				}
				else
				{
					gatewayStatus = "Status.NotActive";
				}
				UpdateStatus((SendEnabled || ReceiveEnabled), SendEnabled, ReceiveEnabled, Resources.GetString(gatewayStatus));
			}
			else
			{
				// Script mode: the script reports results, received messages, status and logs by
				// raising this event. This branch does not set AcceptMessageOut; a
				// GatewayStatusUpdate packet from the script sets it in PostMessagePacket.
				scriptingClient.PostMessagePacketEvent += new PostMessagePacketEventHandler(PostMessagePacket);

				scriptParameters.Add("InstallationFolder", this.installationPath);
				scriptParameters.Add("DataFolder", Path.Combine(this.pluginDataPath, "Gateway." + this.gatewayId));
				// Passes the value last stored by a Statistics packet, as restored from the saved
				// statistics.
				scriptParameters.Add("LastMessageId", this.statistics.lastMessageId.ToString());

				InfoDatabase infoDatabase = new InfoDatabase(infoDatabaseName);

				// Script from the gateway database, otherwise from the info database
				string script = (database != null) ? database.GetScript(gatewayConfiguration.gatewayInfo.scriptName, "") : "";
				if (script == "")
				{
					script = infoDatabase.GetHttpGatewayScript(gatewayConfiguration.gatewayInfo.scriptName);
				}
				// If loading fails, the gateway reports itself inactive and scriptHasErrors stops
				// CheckPauseResume from changing capacity or status later. The loop still runs, so
				// stop requests and script logs are still handled.
				if (scriptingClient.LoadScript(script, scriptInterfaceFileName, gatewayConfiguration.gatewayInfo.scriptLanguage, gatewayConfiguration.gatewayInfo.scriptVariableList, scriptParameters) == false)
				{
					UpdateStatus(false, false, false, Resources.GetString("Gateway.Error.ScriptErrors"));
					// For scripted http gateways we need to use the update methods with these vars
					scriptHasErrors = true;
				}
			}
			// Each pass is wrapped in a try block, so an exception is logged and the loop carries
			// on with the next pass.
			while (Stopping == false)
			{
				try 
				{
					// Fetch all received messages from the plugin host
					HandleMessageListFromHost();

					// Launch timer and timeout events
					StateMachine();

					// As the other gateways do: timed-out messages every two minutes, and the
					// events and trace lines of the partial message database and the script.
					if (IsTimeout(ref lastCleanupTime, new TimeSpan(0, 2, 0)))
					{
						CleanupTimedOutMessage();
						CleanupTimedOutMessageInParts();
						lastCleanupTime = DateTime.Now;
					}
					CheckDatabaseEventLog();
					HandleScriptingEvents();
					HandleScriptingTraceLogs();
				}
				catch (Exception e)
				{
					PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
				}

				// Polls every 10 ms while messages are queued or one is in flight, and every 250
				// ms otherwise.
				if(PendingMessageOutCount > 0 || messageOut != null)
				{
					Thread.Sleep(10);
				}
				else
				{
					Thread.Sleep(250);
				}
			}

			try 
			{
				// The script is unloaded first, then its event and trace queues are drained, so
				// records produced during unloading still reach the logs.
				if (gatewayConfiguration.gatewayInfo.useGenericHTTPGateway == false)
				{
					scriptingClient.UnloadScript();				
					HandleScriptingEvents();
					HandleScriptingTraceLogs();
				}

				UpdateStatus(false, false, false, Resources.GetString("Status.Initializing"));
				this.AcceptMessageOut = false;
				this.AcceptStatusUpdateRequest = false;

				// Runs after AcceptMessageOut is cleared. It fails the in-flight message and
				// everything still queued with a GatewayStopped error.
				CleanupAllMessages();

				// After this close, no more incoming parts can be stored or released.
				messageDatabase.Close();

				PostStatistics(PluginData.SetStatisticsToXml(statistics));

				PostEventLog(DateTime.Now, EventInformation, "HTTP Gateway \"" + moduleName + "\" stopped.", "");
				if (TraceLogEnabled)
				{
					SaveTraceLogLine(DateTime.Now, TraceLogType.General, "HTTP Gateway \"" + moduleName + "\" stopped.");
				}
			}
			catch (Exception e)
			{
				PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
			}

			SetStopped();

			// The final status text is the literal Stopped rather than a resource lookup.
			UpdateStatus("Status", "Stopped");
		}


		#region Private Methods

		/// <summary>
		/// Fails the in-flight message, then drains GetMessageOut until it returns null. Each
		/// message gets a send error with isSendAttempt false and is counted as failed. Example:
		/// one message in flight plus three queued gives four results, and failedMessages rises by
		/// 4.
		/// </summary>
		private void CleanupAllMessages()
		{
			MessageOutResultInfo response = null;
			MessageOutInfo message = null;

			if (messageOut != null)
			{
				response = new MessageOutResultInfo();
				response.recordId = messageOut.recordId;
				response.statusCode = STATUSCODE_SENDERROR;
				response.statusText = Resources.GetString("Status.Error") + ": " + Resources.GetString("Gateway.Error.GatewayStopped");
				response.messageType = messageOut.messageType;
				response.isSendAttempt = false;
				PostMessageOutResult(response);
				statistics.failedMessages++;
				messageOut = null;
			}
			message = GetMessageOut();
			while (message != null)
			{
				response = new MessageOutResultInfo();
				response.recordId = message.recordId;
				response.statusCode = STATUSCODE_SENDERROR;
				response.statusText = Resources.GetString("Status.Error") + ": " + Resources.GetString("Gateway.Error.GatewayStopped");
				response.messageType = message.messageType;
				response.isSendAttempt = false;
				PostMessageOutResult(response);
				statistics.failedMessages++;
				message = GetMessageOut();
			}
		}

		/// <summary>
		/// Used when sending is paused. It first pulls every queued message into a local list,
		/// using the messageOut field as the loop variable so the field ends up null. It then fails
		/// each collected message in queue order with a GatewayStopped error.
		/// </summary>
		private void CleanupUnhandledMessageOutList()
		{
			MessageOutResultInfo response = null;
			MessageOutInfo message = null;
			ArrayList messageOutList = new ArrayList();

			messageOut = GetMessageOut();
			while (messageOut != null)
			{
				messageOutList.Add(messageOut);
				messageOut = GetMessageOut();
			}

			while (messageOutList != null && messageOutList.Count > 0)
			{
				message = (MessageOutInfo)messageOutList[0];
				messageOutList.RemoveAt(0);

				response = new MessageOutResultInfo();
				response.recordId = message.recordId;
				response.statusCode = STATUSCODE_SENDERROR;
				response.statusText = Resources.GetString("Status.Error") + ": " + Resources.GetString("Gateway.Error.GatewayStopped");
				response.messageType = message.messageType;
				response.isSendAttempt = false;
				PostMessageOutResult(response);
				statistics.failedMessages++;
			}
		}

		/// <summary>
		/// Fails the in-flight message when IsTimeout reports that sendActivityTimeout has passed
		/// since its sendStartTime, and logs a timeout error. Statistics are posted whenever a
		/// message is in flight, whether it timed out or not.
		/// </summary>
		private void CleanupTimedOutMessage()
		{
			if (messageOut != null)
			{
				if (IsTimeout(ref messageOut.sendStartTime, sendActivityTimeout))
				{
					MessageOutResultInfo response = new MessageOutResultInfo();
					response.recordId = messageOut.recordId;
					response.statusCode = STATUSCODE_SENDERROR;
					response.statusText = Resources.GetString("Status.Error") + ": " + Resources.GetString("Gateway.Error.Timeout");
					response.messageType = messageOut.messageType;
					response.isSendAttempt = false;
					PostMessageOutResult(response);
					messageOut = null;
					statistics.failedMessages++;
					PostEventLog(DateTime.Now, EventError, Resources.GetString("Gateway.Error.Timeout"), "");
				}
				PostStatistics(PluginData.SetStatisticsToXml(statistics));
			}
		}

		/// <summary>
		/// Asks the partial database for up to 50 stored parts older than smsInPartsTimeout, posts
		/// each one on its own, then removes those records by recordId. A failure before the
		/// removal leaves the records in the database for a later pass.
		/// </summary>
		private void CleanupTimedOutMessageInParts()
		{
			ArrayList messageList;
			ArrayList handledMessageList = new ArrayList();
			try
			{
				messageList = messageDatabase.GetTimedOutSmsInPartsRecordList(smsInPartsTimeout, 50);
				if (messageList.Count > 0)
				{
					foreach (MessageInInfo messageIn in messageList)
					{
						// Without this, HandleMessageIn would store the incomplete part again
						// instead of posting it.
						messageIn.combineMultipartMessages = false;
						HandleMessageIn(messageIn);
						handledMessageList.Add(messageIn.recordId);
					}
					string eventMessage = string.Format("Timeout on partially received message(s), {0} message parts transferred to the received messages list.", messageList.Count);
					// The event trace adds a stack trace of the current frame to the message text.
					string eventTrace = eventMessage + "\r\n" + new System.Diagnostics.StackTrace(new System.Diagnostics.StackFrame(true));
					PostEventLog(DateTime.Now, ThreadBase.EventError, eventMessage, eventTrace);

					if (handledMessageList.Count > 0)
					{
						messageDatabase.RemoveSmsInPartsRecordList(handledMessageList);
					}
				}
			}
			catch (Exception e)
			{
				PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
			}
		}

		/// <summary>
		/// An incomplete multipart message is sent to the partial database, which returns the
		/// messages it can now release: none, or a combined message. A complete or non-combining
		/// message is handled directly. Each released message is posted to the host, unless the
		/// message_in HTTP callback is enabled and returns false.
		/// </summary>
		private void HandleMessageIn(MessageInInfo messageIn)
		{
			ArrayList messageList;
			ArrayList handledMessageList = new ArrayList();
			try
			{
				// Example: totalMessageParts 3 and receivedMessageParts 1 means the part is
				// stored. 1 and 1, or combining turned off, means it is posted at once.
				if (messageIn.combineMultipartMessages && 
					messageIn.totalMessageParts != messageIn.receivedMessageParts)
				{
					// Multipart handling is done by SMS Server
					messageList = new ArrayList();
					messageList.Add(messageIn);
					handledMessageList = messageDatabase.StoreAndCombineMultipartMessageList(messageList);
				}
				else
				{
					handledMessageList.Add(messageIn);
				}

				bool result;
				string eventMessage;
				foreach (MessageInInfo message in handledMessageList)
				{
					try
					{
						// result starts true when callbacks are off, meaning the message is
						// accepted without asking. Only when the gateway option and both global
						// options are on does the callback's return value decide.
						result = !(
							gatewayConfiguration.gatewayInfo.enableHttpCallBacks &&
							ThreadBase.GlobalOptions.httpCallbacksEnabled &&
							ThreadBase.GlobalOptions.httpCallBacksPostMessageIn
							);
						if (!result)
						{
							result = httpCallbacks.SendMessageInCallback(moduleName, message, ThreadBase.GlobalOptions.httpCallBacksMessageInResponse, true);

							if (TraceLogEnabled && message.httpCallbackInfo != "")
							{
								SaveTraceLogLine(DateTime.Now, TraceLogType.General, message.httpCallbackInfo);
								SaveTraceLogLine(DateTime.Now, TraceLogType.General, "    query:     " + message.httpCallbackQuery);
								SaveTraceLogLine(DateTime.Now, TraceLogType.General, "    result:    " + message.httpCallbackResult);
								SaveTraceLogLine(DateTime.Now, TraceLogType.General, "    action:    " + (result ? "message accepted" : "message blocked"));
							}

							if (message.httpCallbackException != null)
							{
								string exceptionMessage = "HTTP callback 'message_in' failed, " +
									(ThreadBase.GlobalOptions.httpCallBacksMessageOutResponse ?
									"message accepted." : "message blocked.");
								PostEventLog(DateTime.Now, EventError, exceptionMessage, message.httpCallbackException.ToString());
								if (TraceLogEnabled)
								{
									SaveTraceLogLine(DateTime.Now, TraceLogType.General, "    exception: " + exceptionMessage + " " + message.httpCallbackException.Message);
								}
							}
						}
						// receivedMessages is counted by PostMessagePacket, not here, so parts
						// later released by a timeout are not counted twice.
						if (result)
						{
							PostMessageIn(message);
							PostStatistics(PluginData.SetStatisticsToXml(statistics));
						}
						else
						{
							SaveTraceLogLine(DateTime.Now, TraceLogType.General, "MessageIn validation failed for message: " + message.pdu);
						}
					}
					catch (Exception e)
					{
						// The per-message try block lets the remaining released messages be
						// handled after one of them fails.
						PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
						SaveTraceLogLine(DateTime.Now, TraceLogType.General, e.Message);
					}
				}
			}
			catch (Exception e)
			{
				PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
			}
		}

		/// <summary>
		/// Moves events recorded by the partial message database into the host event log, keeping
		/// their original times. Warning and Error map to their host types; any other type becomes
		/// information.
		/// </summary>
		private void CheckDatabaseEventLog()
		{
			string eventType;

			ArrayList eventList = messageDatabase.GetEventList();
			if (eventList != null)
			{
				foreach (PartialMessageDatabase.EventRecord eventRecord in eventList)
				{
					switch(eventRecord.eventType)
					{
						case PartialMessageDatabase.EventType.Warning:
							eventType = ThreadBase.EventWarning;
							break;
						case PartialMessageDatabase.EventType.Error:
							eventType = ThreadBase.EventError;
							break;
						default:
							eventType = ThreadBase.EventInformation;
							break;
					}
					PostEventLog(eventRecord.eventTime, eventType, eventRecord.eventString, eventRecord.eventTrace);
				}
			}
		}

		/// <summary>
		/// Parses the XML configuration and applies send and receive flags, capacity, status key,
		/// trace logging and quiet hours. For scripted gateways it also opens HTTPGateway.sqlite.
		/// StateMachine calls it again whenever ConfigurationChanged is set.
		/// </summary>
		private void LoadConfiguration()
		{
			try
			{
				gatewayConfiguration = PluginData.GetGatewayConfigurationFromXml(Configuration);
				SendEnabled = gatewayConfiguration.sendEnabled;
				ReceiveEnabled = gatewayConfiguration.receiveEnabled;
				// Overrides the constructor's value of 50; CheckPauseResume restores this same
				// value when sending resumes.
				ConcurrentCalls = gatewayConfiguration.gatewayInfo.maximumBatchSize;
				
				if (SendEnabled && ReceiveEnabled)
				{
					gatewayStatus = "Status.SendReceiveReady";
				}
				else if (SendEnabled)
				{
					gatewayStatus = "Status.SendReady";
				}
				else if (ReceiveEnabled)
				{
					gatewayStatus = "Status.ReceiveReady";
				}
				else
				{
					gatewayStatus = "Status.NotActive";
				}


				// If the database cannot be opened, the error is logged and the field keeps its
				// previous value, which is null on the first load.
				if (gatewayConfiguration.gatewayInfo.useGenericHTTPGateway == false)
				{
					string databasePath = Path.Combine(this.pluginDataPath, "Gateway." + this.gatewayId);
					Directory.CreateDirectory(databasePath);
					databasePath = Path.Combine(databasePath, "HTTPGateway.sqlite");
					try
					{
						database = new Database(databasePath, true);
					}
					catch (Exception e)
					{
						PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
					}
				}

				TraceLogEnabled = gatewayConfiguration.gatewayInfo.logCommunicationToFile;
				quietHoursList = ParseQuietHourList(gatewayConfiguration.gatewayInfo.quietHours);
			}
			catch (Exception e)
			{
				PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
			}
		}

		/// <summary>
		/// Any missing or unparsable Statistics entry is ignored and the current statistics object
		/// is kept.
		/// </summary>
		private void LoadStatistics(Hashtable message)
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
		/// One step per loop pass. It handles a configuration reload, callback settings and
		/// pause/resume, starts at most one outgoing message, and forwards one status request to
		/// the script. It then enforces the scripting timeout and posts statistics.
		/// </summary>
		private void StateMachine()
		{
			if (ConfigurationChanged)
			{
				LoadConfiguration();
				UpdateStatus((SendEnabled || ReceiveEnabled), SendEnabled, ReceiveEnabled, gatewayStatus);
			}

			if (GlobalOptionsChanged)
			{
				httpCallbacks.ChangeSettings(
					ThreadBase.GlobalOptions.httpCallBacksWebPage,
					ThreadBase.GlobalOptions.httpCallBacksUsePostMethod,
					ThreadBase.GlobalOptions.httpCallBacksUseMinimalClient,
					ThreadBase.GlobalOptions.httpCallBacksTimeout);
			}

			// Pause/Resume scripted http gateways
			CheckPauseResume();

			// A new message is only taken when none is in flight, which keeps sending strictly one
			// at a time.
			if (messageOut == null)
			{
				messageOut = GetMessageOut();
				if (messageOut != null)
				{
					// Both addresses are rewritten through GetToAddressFromTemplate, each with its
					// own template from the configuration.
					messageOut.to = GetToAddressFromTemplate(gatewayConfiguration.gatewayInfo.numberTemplate, messageOut.to);
					messageOut.from = GetToAddressFromTemplate(gatewayConfiguration.gatewayInfo.sourceAddressTemplate, messageOut.from);

					// Generic mode creates a new HTTPClient for each message and sends
					// synchronously, so the result is posted within this call.
					if (gatewayConfiguration.gatewayInfo.useGenericHTTPGateway)
					{
						// Initialize an HTTP gateway client
						HTTPClient httpClient = new HTTPClient(
							gatewayConfiguration.gatewayInfo.httpWebPage,
							gatewayConfiguration.gatewayInfo.httpQuery,
							gatewayConfiguration.gatewayInfo.httpClientUsePostMethod,
							gatewayConfiguration.gatewayInfo.httpAcceptHTTPResponse,
							gatewayConfiguration.gatewayInfo.httpResponse,
							gatewayConfiguration.gatewayInfo.httpMessageEncoding,
							gatewayConfiguration.gatewayInfo.httpMaxMessageLength,
							gatewayConfiguration.gatewayInfo.httpAuthentication,
							gatewayConfiguration.gatewayInfo.httpUsername,
							gatewayConfiguration.gatewayInfo.httpPassword,
							gatewayConfiguration.gatewayInfo.httpTimeout
							);

						try
						{
							// Send the message to the HTTP gateway
							if (httpClient.SendMessage(messageOut.to, messageOut.from, messageOut.message,
								messageOut.messageGuid, messageOut.messageInfo, messageOut.userId, messageOut.userInfo))
							{
								MessageOutResultInfo response = new MessageOutResultInfo();
								response.recordId = messageOut.recordId;
								response.statusCode = STATUSCODE_SENDSUCCESS;
								response.statusText = "Success: Message accepted by the HTTP server";
								response.messageType = messageOut.messageType;

								PostMessageOutResult(response);
								statistics.sentMessages++;
							}
							else
							{
								MessageOutResultInfo response = new MessageOutResultInfo();
								response.recordId = messageOut.recordId;
								response.statusCode = STATUSCODE_SENDERROR;
								response.statusText = "Error: Unexpected response from the HTTP server";
								// A status code of -1 means no code is available, so errorCode is
								// left unset. The response text is cut to 80 characters; for
								// example, a 200-character body keeps its first 80.
								if (httpClient.HTTPResponseStatusCode != -1)
								{
									response.errorCode = httpClient.HTTPResponseStatusCode.ToString();
								}
								response.errorText = httpClient.HTTPResponse;
								if (response.errorText.Length > 80)
								{
									response.errorText = response.errorText.Substring(0, 80);
								}
								response.messageType = messageOut.messageType;

								PostMessageOutResult(response);
								statistics.failedMessages++;
							}
						}
						catch (Exception e)
						{
							MessageOutResultInfo response = new MessageOutResultInfo();
							response.recordId = messageOut.recordId;
							response.statusCode = STATUSCODE_SENDERROR;
							response.statusText = "Error: " + e.Message;
							response.messageType = messageOut.messageType;
							if (httpClient.HTTPResponseStatusCode != -1)
							{
								response.errorCode = httpClient.HTTPResponseStatusCode.ToString();
							}
							response.errorText = httpClient.HTTPResponse;
							if (response.errorText.Length > 80)
							{
								response.errorText = response.errorText.Substring(0, 80);
							}
							PostMessageOutResult(response);
							statistics.failedMessages++;
							PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
						}
						// Generic sends finish inside this call, so the in-flight slot is freed
						// before the client's trace lines are copied.
						messageOut = null;

						// The client's trace lines are written only when logCommunicationToFile is
						// set. Send and Receive keep their type, and any other type becomes
						// General.
						ArrayList lines = httpClient.GetTraceLogList();
						if (gatewayConfiguration.gatewayInfo.logCommunicationToFile)
						{
							foreach (HTTPClient.TraceLogLine line in lines)
							{
								switch (line.type)
								{
									case HTTPClient.TraceLogType.Send:
										SaveTraceLogLine(line.logDate, TraceLogType.Send, line.logLine);
										break;
									case HTTPClient.TraceLogType.Receive:
										SaveTraceLogLine(line.logDate, TraceLogType.Receive, line.logLine);
										break;
									default:
										SaveTraceLogLine(line.logDate, TraceLogType.General, line.logLine);
										break;
								}
							}
						}
					}
					else
					{
						// Script mode: the message is handed over as a MessageOut packet. It stays
						// in messageOut until the script answers with MessageOutResult or
						// DispatchMessage, or until the timeout below fires.
						Hashtable hashtable = new Hashtable();
						hashtable.Add("PacketName", "MessageOut");
						hashtable.Add("RecordId", messageOut.recordId);
						hashtable.Add("To", messageOut.to);
						hashtable.Add("From", messageOut.from);
						hashtable.Add("Message", messageOut.message);
						hashtable.Add("MessageType", messageOut.messageType);
						hashtable.Add("ValidityPeriod", messageOut.validityPeriod.ToString());
						try
						{
							// Log send time to be able to control a timeout
							lastScriptingSendMessageTime = DateTime.Now;
							scriptingClient.HandleScriptMessageOut(hashtable);
						}
						catch (Exception e)
						{
							// If the handover throws, the message fails at once with errorCode 0
							// and the exception text, and the slot is freed.
							MessageOutResultInfo response = new MessageOutResultInfo();
							response.recordId = messageOut.recordId;
							response.statusCode = STATUSCODE_SENDERROR;
							response.statusText = "Gateway.Error.Exception";
							response.errorCode = "0";
							response.errorText = e.Message;
							response.messageType = messageOut.messageType;

							PostMessageOutResult(response);
							statistics.failedMessages++;
							PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
							messageOut = null;
						}
					}
				}
			}

			StatusUpdateRequestInfo statusUpdateRequest = GetStatusUpdateRequest();
			// Status requests are only forwarded in script mode; in generic mode the request
			// returned here is not passed anywhere.
			if (statusUpdateRequest != null && gatewayConfiguration.gatewayInfo.useGenericHTTPGateway == false)
			{
				Hashtable hashtable = new Hashtable();
				hashtable.Add("PacketName", "StatusRequest");
				hashtable.Add("MessageId", statusUpdateRequest.messageId);
				try
				{
					scriptingClient.HandleScriptStatusRequest(hashtable);
				}
				catch (Exception e)
				{
					PostEventLog(DateTime.Now, EventError, e.Message, e.ToString());
				}
			}

			// Example: a message handed to the script that has no result two minutes later is
			// failed here with a timeout status. In generic mode messageOut is already null at
			// this point.
			if (messageOut != null && IsTimeout(ref lastScriptingSendMessageTime, scriptingSendTimeout))
			{
				MessageOutResultInfo response = new MessageOutResultInfo();
				response.recordId = messageOut.recordId;
				response.statusCode = STATUSCODE_SENDERROR;
				response.statusText = "Gateway.Error.Timeout";
				response.messageType = messageOut.messageType;

				PostMessageOutResult(response);
				statistics.failedMessages++;

				messageOut = null;
			}
			// Statistics are posted on every pass, whether or not anything changed.
			PostStatistics(PluginData.SetStatisticsToXml(statistics));
		}

		// Pause/Resume scripted http gateways
		private void CheckPauseResume()
		{
			// We need to flag the state change event
			bool changeStateFlag = false;
			// isQuietHour keeps the last seen state. When IsQuietHour's answer differs, the state
			// flips and PauseSending or ResumeSending is raised, and both are handled just below
			// in the same call.
			if (Weldador.PluginThread.IsQuietHour(quietHoursList) != isQuietHour)
			{
				isQuietHour = !isQuietHour;
				if (isQuietHour)
				{
					this.PauseSending = true;
					PostEventLog(DateTime.Now, ThreadBase.EventWarning, "Quiet hours started, sending messages paused", "");
					if (TraceLogEnabled)
					{
						SaveTraceLogLine(DateTime.Now, TraceLogType.General, "Quiet hours started, sending messages paused");
					}
				}
				if (!isQuietHour)
				{
					this.ResumeSending = true;
					PostEventLog(DateTime.Now, ThreadBase.EventWarning, "Quiet hours ended, sending messages resumed", "");
					if (TraceLogEnabled)
					{
						SaveTraceLogLine(DateTime.Now, TraceLogType.General, "Quiet hours ended, sending messages resumed");
					}
				}
				// Marks that quiet hours already logged this change, so the generic pause or
				// resume message below is not logged a second time.
				changeStateFlag = true;
			}

			// Pausing drops capacity to zero, reports a paused status and fails every queued
			// message. With script errors, only the flag reset below happens.
			if (this.PauseSending)
			{
				// For scripted http gateways we need to use the update methods with these vars
				if (!scriptHasErrors)
				{
					this.ConcurrentCalls = 0;
					this.UpdateMessageOutCapacity();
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
					this.UpdateStatus(true, SendEnabled, ReceiveEnabled, gatewayStatus);
					CleanupUnhandledMessageOutList();

					// Prevents double entries in the event log, when quiet hours sets pause.
					if (!changeStateFlag)
					{
						this.PostEventLog(DateTime.Now, ThreadBase.EventWarning, "Sending messages paused", "");
						if (TraceLogEnabled)
						{
							SaveTraceLogLine(DateTime.Now, TraceLogType.General, "Sending messages paused");
						}
					}
				}
				// The flag is cleared whether or not the pause was applied, so each request is
				// acted on once.
				this.PauseSending = false;
			}
			if (this.ResumeSending)
			{
				// For scripted http gateways we need to use the update methods with these vars
				if (!scriptHasErrors)
				{
					// Resuming restores capacity to the configured batch size and reports a ready
					// status.
					this.ConcurrentCalls = gatewayConfiguration.gatewayInfo.maximumBatchSize;
					this.UpdateMessageOutCapacity();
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
					this.UpdateStatus(true, SendEnabled, ReceiveEnabled, gatewayStatus);

					// Prevents double entries in the event log, when quiet hours sets pause.
					if (!changeStateFlag)
					{
						this.PostEventLog(DateTime.Now, ThreadBase.EventWarning, "Sending messages resumed", "");
						if (TraceLogEnabled)
						{
							SaveTraceLogLine(DateTime.Now, TraceLogType.General, "Sending messages resumed");
						}
					}
				}
				this.ResumeSending = false;
			}
		}

		#endregion


		#region IScriptHost Members

		/// <summary>
		/// Entry point for the script. It dispatches on PacketName and reads each field with a
		/// default value. Packet names it does not match, and TraceLog packets while trace logging
		/// is off, are ignored.
		/// </summary>
		public void PostMessagePacket(Hashtable packet)
		{
			MessageOutResultInfo messageResponse;
			MessageInInfo messageIn;
			// This local shadows the field; the field itself is cleared through this.messageOut.
			MessageOutInfo messageOut;
			string packetName = GetHashtableValue(packet, "PacketName", "");
			string eventType;
			string eventMessage;
			string eventTrace;
			string traceLogType;
			string traceLogTag;
			string traceLogMessage;
			string traceLogModule;
			TraceLogType logType;

			// The script hands a message back to the host for dispatch, with Gateway and
			// BackupGateway taken from the packet. The in-flight slot is freed without posting a
			// send result here.
			if (packetName == "DispatchMessage")
			{
				messageOut = new MessageOutInfo();
				messageOut.recordId = GetHashtableValue(packet, "RecordId", "");
				messageOut.to = GetHashtableValue(packet, "To", "");
				messageOut.from = GetHashtableValue(packet, "From", "");
				messageOut.message = GetHashtableValue(packet, "Message", "");
				messageOut.messageType = GetHashtableValue(packet, "MessageType", "");
				messageOut.gateway = GetHashtableValue(packet, "Gateway", "");
				messageOut.backupGateway = GetHashtableValue(packet, "BackupGateway", "");

				PostDispatchMessageOut(messageOut);
				this.messageOut = null;
			}
			else if (packetName == "MessageOutResult")
			{
				messageResponse = new MessageOutResultInfo();
				messageResponse.recordId = GetHashtableValue(packet, "RecordId", "");
				messageResponse.pdu = GetHashtableValue(packet, "PDU", "");
				messageResponse.messageId = GetHashtableValue(packet, "MessageId", "");
				messageResponse.messageType = GetHashtableValue(packet, "MessageType", "");
				messageResponse.messageParts = GetHashtableValue(packet, "MessageParts", "1");
				messageResponse.statusCode = GetHashtableValue(packet, "StatusCode", "");
				messageResponse.statusText = GetHashtableValue(packet, "StatusText", "");
				messageResponse.errorCode = GetHashtableValue(packet, "ErrorCode", "");
				messageResponse.errorText = GetHashtableValue(packet, "ErrorText", "");
				messageResponse.sendTime = GetHashtableValue(packet, "SendTime", DateTime.Now);
				messageResponse.receiveTime = GetHashtableValue(packet, "ReceiveTime", DateTime.MaxValue);
				// Only the exact string 1 counts as true; anything else, including a missing key,
				// is false.
				messageResponse.sendStatusRequest = (GetHashtableValue(packet, "SendStatusRequest", "0") == "1") ? true : false;

				// A non-numeric or empty StatusCode is replaced by STATUSCODE_SENDERROR and
				// counted as 300. Example: 250 is counted as sent, while 404 or abc is counted as
				// failed, since only 200 to 299 count as success.
				int statusCode;
				try
				{
					statusCode = Convert.ToInt32(messageResponse.statusCode);
				}
				catch
				{
					// Set errors to 300
					messageResponse.statusCode = STATUSCODE_SENDERROR;
					statusCode = 300;
				}

				// Message sent or failed, send result back to SMS Server
				PostMessageOutResult(messageResponse);
				// Any MessageOutResult packet frees the in-flight slot, so the next pass of
				// StateMachine can take a new message.
				this.messageOut = null;

				if (statusCode >= 200 && statusCode <= 299)
				{
					statistics.sentMessages++;
				}
				else
				{
					statistics.failedMessages++;
				}
				PostStatistics(PluginData.SetStatisticsToXml(statistics));
			}
			else if (packetName == "MessageOutResultUpdate")
			{
				// Updates an earlier result identified only by messageId; statistics are not
				// changed.
				messageResponse = new MessageOutResultInfo();
				messageResponse.messageId = GetHashtableValue(packet, "MessageId", "");
				messageResponse.statusCode = GetHashtableValue(packet, "StatusCode", "");
				messageResponse.statusText = GetHashtableValue(packet, "StatusText", "");
				messageResponse.errorCode = GetHashtableValue(packet, "ErrorCode", "");
				messageResponse.errorText = GetHashtableValue(packet, "ErrorText", "");
				messageResponse.receiveTime = GetHashtableValue(packet, "ReceiveTime", DateTime.MaxValue);

				// Update message out status
				PostMessageOutResultUpdate(messageResponse);
			}
			else if (packetName == "MessageIn")
			{
				// A MessageIn packet while receiving is disabled is logged as an error and
				// dropped.
				if (!ReceiveEnabled)
				{
					PostEventLog(DateTime.Now, ThreadBase.EventError, Resources.GetString("Error.ReceiveDisabled"), "");
				}
				else
				{
					messageIn = new MessageInInfo();
					messageIn.to = GetHashtableValue(packet, "To", "");
					messageIn.from = GetHashtableValue(packet, "From", "");
					messageIn.message = GetHashtableValue(packet, "Message", "");
					messageIn.messageType = GetHashtableValue(packet, "MessageType", "");
					messageIn.messageId = GetHashtableValue(packet, "MessageId", "");
					messageIn.userId = GetHashtableValue(packet, "UserId", "");
					messageIn.pdu = GetHashtableValue(packet, "PDU", "");
					// Part fields default to 1, so a single-part message needs no part keys and is
					// posted without being stored.
					messageIn.messagePart = GetHashtableValue(packet, "MessagePart", 1L);
					messageIn.totalMessageParts = GetHashtableValue(packet, "TotalMessageParts", 1L);
					messageIn.receivedMessageParts = GetHashtableValue(packet, "ReceivedMessageParts", 1L);
					messageIn.sendTime = GetHashtableValue(packet, "SendTime", DateTime.Now);
					messageIn.receiveTime = GetHashtableValue(packet, "ReceiveTime", DateTime.MaxValue);

					HandleMessageIn(messageIn);
					// Each MessageIn packet is counted, including each part of a multipart
					// message.
					statistics.receivedMessages++;
					PostStatistics(PluginData.SetStatisticsToXml(statistics));
				}
			}
			else if (packetName == "Statistics")
			{
				statistics.credits = GetHashtableValue(packet, "Credits", "");
				// lastMessageId is given back to the script as LastMessageId on the next Run.
				statistics.lastMessageId = GetHashtableValue(packet, "LastMessageId", 0L);
				PostStatistics(PluginData.SetStatisticsToXml(statistics));
			}
			else if (packetName == "GatewayStatusUpdate")
			{

				// The script can only narrow what the configuration allows. Example: the
				// configuration enables sending but the packet sends SendEnabled 0, so sending is
				// off and no more messages or status requests are accepted.
				SendEnabled = (gatewayConfiguration.sendEnabled && GetHashtableValue(packet, "SendEnabled", "") == "1");
				ReceiveEnabled = (gatewayConfiguration.receiveEnabled && GetHashtableValue(packet, "ReceiveEnabled", "") == "1");
				AcceptMessageOut = SendEnabled;
				AcceptStatusUpdateRequest = SendEnabled;

				// With no GatewayStatus text, the status key is derived from the flags and
				// translated; otherwise the script's text is used as given.
				if (GetHashtableValue(packet, "GatewayStatus", "") == "")
				{
					if (SendEnabled && ReceiveEnabled)
					{
						gatewayStatus = "Status.SendReceiveReady";
					}
					else if (SendEnabled)
					{
						gatewayStatus = "Status.SendReady";
					}
					else if (ReceiveEnabled)
					{
						gatewayStatus = "Status.ReceiveReady";
					}
					else
					{
						gatewayStatus = "Status.NotActive";
					}
					UpdateStatus((SendEnabled || ReceiveEnabled), SendEnabled, ReceiveEnabled, Resources.GetString(gatewayStatus));
				}
				else
				{
					UpdateStatus((SendEnabled || ReceiveEnabled), SendEnabled, ReceiveEnabled, GetHashtableValue(packet, "GatewayStatus", ""));
				}
			}
			else if (packetName == "EventLog")
			{
				eventMessage = GetHashtableValue(packet, "EventMessage", "");
				eventTrace = GetHashtableValue(packet, "EventDescription", "");

				// EventType 1 means warning, 2 means error, and anything else, including a missing
				// value, means information.
				eventType = ThreadBase.EventInformation;
				if (GetHashtableValue(packet, "EventType", "") == "1")
				{
					eventType = ThreadBase.EventWarning;
				}
				if (GetHashtableValue(packet, "EventType", "") == "2")
				{
					eventType = ThreadBase.EventError;
				}

				PostEventLog(DateTime.Now, eventType, eventMessage, eventTrace);
			}
			else if (packetName == "TraceLog" && TraceLogEnabled)
			{
				traceLogMessage = GetHashtableValue(packet, "TraceLogMessage", "");

				// TraceLogType 1 means Send, 2 means Receive, 3 means NewLine, and anything else
				// means General.
				traceLogType = GetHashtableValue(packet, "TraceLogType", "");
				logType = ThreadBase.TraceLogType.General;
				if (traceLogType == "1")
				{
					logType = ThreadBase.TraceLogType.Send;
				}
				if (traceLogType == "2")
				{
					logType = ThreadBase.TraceLogType.Receive;
				}
				if (traceLogType == "3")
				{
					logType = ThreadBase.TraceLogType.NewLine;
				}

				traceLogModule = GetHashtableValue(packet, "TraceLogModule", "");
				traceLogTag = GetHashtableValue(packet, "TraceLogTag", "");

				SaveTraceLogLine(DateTime.Now, logType, traceLogModule, traceLogTag, traceLogMessage);
			}
		}

		#endregion


		#region Scripting client event handling

		/// <summary>
		/// Moves events queued by the scripting client into the host event log with their own
		/// times. It runs on every loop pass and once more after the script is unloaded.
		/// </summary>
		private void HandleScriptingEvents()
		{
			ArrayList eventList = scriptingClient.GetEventList();
			if (eventList != null)
			{
				foreach (ScriptingClient.EventRecord eventRecord in eventList)
				{
					PostEventLog(eventRecord.eventTime, eventRecord.eventType, eventRecord.eventString, eventRecord.eventTrace);
				}
			}
		}

		/// <summary>
		/// The trace list is fetched on every call, even when trace logging is off, but lines are
		/// only written while it is on. Send, Receive and NewLine keep their type, and anything
		/// else becomes General.
		/// </summary>
		private void HandleScriptingTraceLogs()
		{
			ArrayList eventList;
			TraceLogType traceLogType = TraceLogType.General;

			eventList = scriptingClient.GetTraceLogList();
			if (TraceLogEnabled && eventList != null)
			{
				foreach (ScriptingClient.TraceLogRecord eventRecord in eventList)
				{
					switch (eventRecord.traceLogType)
					{
						case ScriptingClient.TraceLogType.Send:
							traceLogType = TraceLogType.Send;
							break;
						case ScriptingClient.TraceLogType.Receive:
							traceLogType = TraceLogType.Receive;
							break;
						case ScriptingClient.TraceLogType.NewLine:
							traceLogType = TraceLogType.NewLine;
							break;
						default:
							traceLogType = TraceLogType.General;
							break;
					}
					SaveTraceLogLine(eventRecord.traceLogTime, traceLogType, eventRecord.traceLogString);
				}
			}
		}

		#endregion
	}
}
