/*
 * Runs one gateway plugin thread that compiles a user script in C# or Visual Basic, stored in a
 * per-gateway database file, and hands it queued outgoing messages. Only one message at a time is
 * held in messageOut. Run loads the configuration and compiles the script, then polls every 250
 * ms, draining host messages and calling StateMachine, and checks for a stalled send every two
 * minutes. The script reports back through PostMessagePacket to dispatch messages, report send
 * results, deliver incoming messages or write logs. Those result packets, the timeouts and the
 * cleanup methods all clear messageOut so the next message can go out. Quiet hours and pause or
 * resume requests change ConcurrentCalls and fail whatever is queued, and each outcome updates the
 * statistics posted to the host as XML.
 */
using System;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Diagnostics;
using System.Threading;
using System.Reflection;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
using Microsoft.VisualBasic;
using Microsoft;
using Weldador;
using WeldadorMessageServer;


namespace ScriptingGateway
{
	public class ScriptingGateway : Weldador.GatewayPluginThread, WeldadorMessageServer.IScriptHost
	{
		/// <summary>
		/// Reads the gateway name, the XML configuration string, the log folder and the plugin data
		/// path from the host hashtable, with empty strings as defaults. ConcurrentCalls of 50
		/// holds only until LoadConfiguration sets it to maximumBatchSize.
		/// </summary>
		public ScriptingGateway(System.String gatewayId, System.Collections.Hashtable configuration)
		: base(gatewayId, "", configuration)
		{
			// setup plugin
			ConcurrentCalls = 50;
			//
			this.gatewayId = gatewayId;
			this.gatewayName = GetHashtableValue(configuration, "GatewayName", "");
			this.moduleName = this.gatewayName;
			this.Configuration = GetHashtableValue(configuration, "Configuration", "");
			string logFolderPath = GetHashtableValue(configuration, "LogFolderPath", "");
			this.pluginDataPath = GetHashtableValue(configuration, "pluginDataPath", "");
			// An empty log folder leaves the base class's trace folder unchanged.
			if (logFolderPath != "")
			{
				TraceLogFolderPath = logFolderPath;
			}
			// PluginInterface.dll beside the entry executable is the reference that CompileScript
			// adds for the script interfaces.
			this.scriptInterfaceFileName = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
			this.scriptInterfaceFileName = Path.Combine(scriptInterfaceFileName, "PluginInterface.dll");
			httpCallbacks = new Weldador.HTTPCallbacks(
				GlobalOptions.httpCallBacksWebPage, 
				GlobalOptions.httpCallBacksUsePostMethod, 
				GlobalOptions.httpCallBacksUseMinimalClient,
				GlobalOptions.httpCallBacksTimeout
			);
			// statistics
			LoadStatistics(configuration);
		}

		/// <summary>
		/// Thread body with three phases: startup, a polling loop until Stopping is set, then
		/// shutdown. Each phase catches its own exceptions, so a failed startup still reaches the
		/// loop and a failed pass does not end the thread.
		/// </summary>
		public void Run()
		{
			// start sending and receiving
			Start();

			// startup
			try
			{
				// configuration
				LoadConfiguration();
				UpdateStatus("Status", Resources.GetString("Status.Initializing"));
				PostEventLog(System.DateTime.Now, EventInformation, "Scripting gateway \"" + moduleName + "\" started.");
				if (TraceLogEnabled)
				{
					SaveTraceLogLine(System.DateTime.Now, TraceLogType.General, "Scripting gateway \"" + moduleName + "\" started.");
				}
			}
			catch(Exception exception)
			{
				PostEventLog(System.DateTime.Now, EventError, exception.Message, exception.ToString());
			}

			// compile script; a language without a compiler here (Visual Basic under Mono) throws
			bool scriptLoaded = false;
			try
			{
				scriptLoaded = LoadScript();
			}
			catch (Exception exception)
			{
				PostEventLog(System.DateTime.Now, EventError, exception.Message, exception.ToString());
			}
			// Only a loaded script opens the gateway to outgoing messages and status requests.
			// Otherwise the gateway reports script errors and stays closed, and scriptHasErrors
			// makes CheckPauseResume skip its capacity and status changes.
			if (scriptLoaded == true)
			{
				AcceptMessageOut = true;
				AcceptStatusUpdateRequest = true;
				// gatewayStatus holds the resource key chosen in LoadConfiguration, and GetString
				// returns the key itself if nothing matches.
				UpdateStatus(true, SendEnabled, ReceiveEnabled, Resources.GetString(gatewayStatus));
			}
			else
			{
				UpdateStatus(false, false, false, Resources.GetString("Gateway.Error.ScriptErrors"));
				scriptHasErrors = true;
			}

			// main thread cycle
			while (!Stopping)
			{
				try
				{
					// check if there is a new message for dispatching
					HandleMessageListFromHost();
					//
					StateMachine();
					// are there statistics to be cleared
					if (ClearStatistics)
					{
						// A fresh statistics object is posted at once so the host sees the zeroed
						// counters.
						statistics = new PluginData.GatewayStatistics();
						PostStatistics(PluginData.SetStatisticsToXml(statistics));
						ClearStatistics = false;
					}
					//
					if (IsTimeout(ref lastCleanupTime, new System.TimeSpan(0, 2, 0)))
					{
						// Runs at most every two minutes, checking the in-flight message against
						// sendActivityTimeout.
						CleanupTimedOutMessage();
						lastCleanupTime = System.DateTime.Now;
					}
				}
				catch (Exception exception)
				{
					PostEventLog(System.DateTime.Now, EventError, exception.Message, exception.ToString());
				}

				// main thread sleeps for 250ms
				Thread.Sleep(250);
			}

			// shutdown
			try
			{
				// unload script
				UnloadScript();
				//
				UpdateStatus(false, false, false, Resources.GetString("Status.Initializing"));
				// Intake is closed before CleanupAllMessages runs, so each message still held or
				// queued gets a result before the thread stops.
				AcceptMessageOut = false;
				AcceptStatusUpdateRequest = false;
				//
				CleanupAllMessages();
				// post statistics
				PostStatistics(PluginData.SetStatisticsToXml(statistics));

				// let eventlog know that we are stopping
				PostEventLog(System.DateTime.Now, EventInformation, "Scripting gateway \"" + moduleName + "\" stopped.");
				if (TraceLogEnabled)
				{
					SaveTraceLogLine(System.DateTime.Now, TraceLogType.General, "Scripting gateway \"" + moduleName + "\" stopped.");
				}
			}
			catch (Exception exception)
			{
				PostEventLog(System.DateTime.Now, EventError, exception.Message, exception.ToString());
			}

			// stop sending, receiving and stop pumping messages
			SetStopped();
			// "Stopped" is set as a literal, not looked up in resources.
			UpdateStatus("Status", "Stopped");
		}


		/// <summary>
		/// Fails the in-flight message and then every message still queued by the host. Each gets a
		/// send-error result with "gateway stopped" text and is counted as failed, and
		/// isSendAttempt false marks that nothing was sent. The loop ends when GetMessageOut
		/// returns null.
		/// </summary>
		private void CleanupAllMessages()
		{
			MessageOutResultInfo messageOutResult = null;

			if (messageOut != null)
			{
				messageOutResult = new MessageOutResultInfo();
				messageOutResult.recordId = messageOut.recordId;
				messageOutResult.statusCode = STATUSCODE_SENDERROR;
				messageOutResult.statusText = Resources.GetString("Status.Error") + ": " + Resources.GetString("Gateway.Error.GatewayStopped");
				messageOutResult.messageType = messageOut.messageType;
				messageOutResult.isSendAttempt = false;
				PostMessageOutResult(messageOutResult);
				statistics.failedMessages++;
				//
				messageOut = null;
			}

			MessageOutInfo message = GetMessageOut();
			while (message != null)
			{
				messageOutResult = new MessageOutResultInfo();
				messageOutResult.recordId = message.recordId;
				messageOutResult.statusCode = STATUSCODE_SENDERROR;
				messageOutResult.statusText = Resources.GetString("Status.Error") + ": " + Resources.GetString("Gateway.Error.GatewayStopped");
				messageOutResult.messageType = message.messageType;
				messageOutResult.isSendAttempt = false;
				PostMessageOutResult(messageOutResult);
				statistics.failedMessages++;
				//
				message = GetMessageOut();
			}
		}

		/// <summary>
		/// Fails the in-flight message when IsTimeout reports its sendStartTime past
		/// sendActivityTimeout. Statistics are posted whenever a message is in flight, whether or
		/// not it timed out.
		/// </summary>
		private void CleanupTimedOutMessage()
		{
			MessageOutResultInfo	messageOutResult = null;

			if (messageOut != null)
			{
				if (IsTimeout(ref messageOut.sendStartTime, sendActivityTimeout) == true)
				{
					messageOutResult = new MessageOutResultInfo();
					messageOutResult.recordId = messageOut.recordId;
					messageOutResult.statusCode = STATUSCODE_SENDERROR;
					messageOutResult.statusText = Resources.GetString("Status.Error") + ": " + Resources.GetString("Gateway.Error.Timeout");
					messageOutResult.messageType = messageOut.messageType;
					messageOutResult.isSendAttempt = false;
					PostMessageOutResult(messageOutResult);
					// Clearing messageOut lets StateMachine fetch the next queued message on its
					// next pass.
					messageOut = null;
					statistics.failedMessages++;
					PostEventLog(System.DateTime.Now, EventError, Resources.GetString("Gateway.Error.Timeout"));
				}
				PostStatistics(PluginData.SetStatisticsToXml(statistics));
			}
		}

		/// <summary>
		/// Drains the host queue into a local list first, then fails each entry as "gateway
		/// stopped" and counts it. The drain uses the messageOut field as its cursor, so messageOut
		/// is null when this returns.
		/// </summary>
		private void CleanupPendingMessageOutList()
		{
			MessageOutResultInfo messageOutResultInfo = null;
			MessageOutInfo messageOutInfo = null;
			ArrayList readMessageList = new ArrayList();
			messageOut = GetMessageOut();
			while (messageOut != null)
			{
				readMessageList.Add(this.messageOut);
				messageOut = GetMessageOut();
			}
			while ((readMessageList != null) && (readMessageList.Count > 0))
			{
				messageOutInfo = (MessageOutInfo)readMessageList[0];
				readMessageList.RemoveAt(0);
				messageOutResultInfo = new MessageOutResultInfo();
				messageOutResultInfo.recordId = messageOutInfo.recordId;
				messageOutResultInfo.statusCode = STATUSCODE_SENDERROR;
				messageOutResultInfo.statusText = Resources.GetString("Status.Error") + ": " + Resources.GetString("Gateway.Error.GatewayStopped");
				messageOutResultInfo.messageType = messageOutInfo.messageType;
				messageOutResultInfo.isSendAttempt = false;
				PostMessageOutResult(messageOutResultInfo);
				statistics.failedMessages++;
			}
		}

		/// <summary>
		/// Applies the XML configuration: send and receive flags, batch size, status key, database,
		/// quiet hours and trace flag. An exception partway through is logged, and the settings
		/// after that point keep their previous values.
		/// </summary>
		private void LoadConfiguration()
		{
			try
			{
				// load configuration from xml
				gatewayConfiguration = PluginData.GetGatewayConfigurationFromXml(Configuration);
				// accept send and receive?
				SendEnabled = gatewayConfiguration.sendEnabled;
				ReceiveEnabled = gatewayConfiguration.receiveEnabled;
				// maximum concurrent messages to be outgoing?
				ConcurrentCalls = gatewayConfiguration.gatewayInfo.maximumBatchSize;
				// create proper gateway status text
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
				// set database filename
				string databasePath = Path.Combine(pluginDataPath, "Gateway." + this.gatewayId);
				Directory.CreateDirectory(databasePath);
				databasePath = Path.Combine(databasePath, "ScriptingGateway.sqlite");
				// open database
				try
				{
					database = new Database(databasePath, true);
					// A newly created database is seeded with the resource template for the
					// configured language, stored under the configured script name. Any language
					// other than VisualBasic gets the C# template.
					if (database.IsDatabaseCreated == true)
					{
						string script = "";
						if (gatewayConfiguration.gatewayInfo.scriptLanguage == PluginData.ScriptLanguage.VisualBasic)
						{
							script = Resources.GetString("Script.VisualBasic");
						}
						else
						{
							script = Resources.GetString("Script.CSharp");
						}
						database.SetScript(gatewayConfiguration.gatewayInfo.scriptName, script);
					}
				}
				catch (Exception exception)
				{
					// If the Database constructor throws, database keeps its previous value, null
					// on first load. In that case LoadScript returns false.
					PostEventLog(System.DateTime.Now, EventError, exception.Message, exception.ToString());
				}
				// process quiet hours information
				quietHoursList = ParseQuietHourList(gatewayConfiguration.gatewayInfo.quietHours);
				// debug and trace
				TraceLogEnabled = gatewayConfiguration.gatewayInfo.logCommunicationToFile;
			}
			catch (Exception exception)
			{
				PostEventLog(System.DateTime.Now, EventError, exception.Message, exception.ToString());
			}
		}

		/// <summary>
		/// Restores counters from the "Statistics" XML in the host hashtable. Any failure keeps the
		/// empty statistics object from the field initializer.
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
		/// One polling pass in this order: reload changed configuration, refresh HTTP callback
		/// settings and apply pause or resume. Then hand the next queued message to the script if
		/// none is in flight, forward at most one status request, and fail the in-flight message
		/// once scriptingSendTimeout has passed since the handover.
		/// </summary>
		private void StateMachine()
		{
		  Hashtable messageInfo;
		  MessageOutResultInfo messageOutResult;
		  StatusUpdateRequestInfo statusUpdateRequest;
		  bool validMessage = false;
			// check for configuration and/or global options updates
			// --------------------------------------------------------------------------------
			if (ConfigurationChanged == true)
			{
				LoadConfiguration();
				UpdateStatus(true, SendEnabled, ReceiveEnabled, gatewayStatus);
			}
			// 
			if (GlobalOptionsChanged == true)
			{
				httpCallbacks.ChangeSettings(
					GlobalOptions.httpCallBacksWebPage, 
					GlobalOptions.httpCallBacksUsePostMethod, 
					GlobalOptions.httpCallBacksUseMinimalClient,
					GlobalOptions.httpCallBacksTimeout
				);
			}
			// check for pause and resumes
			// --------------------------------------------------------------------------------
			CheckPauseResume();
			// if there are messages available for sending, and the gateway is not
			// sending an other message, schedule a message to the gateway
			// --------------------------------------------------------------------------------
			if (messageOut == null)
			{
				// validMessage true ends the loop, either because the queue is empty or because
				// the script took the message. When the script throws, that message is failed and
				// the next one is fetched, so one bad message does not block the queue. The retry
				// stops once Stopping is set.
				messageOut = GetMessageOut();
				// if there are no messages pending, or all messages timed out..
				validMessage = (messageOut == null);
				while (validMessage == false)
				{
					validMessage = true;
					// send message
					messageInfo = new Hashtable();
					// Packet fields the script receives for an outgoing message; ValidityPeriod is
					// passed as text.
					messageInfo.Add("PacketName", "MessageOut");
					messageInfo.Add("RecordId", messageOut.recordId);
					messageInfo.Add("To", messageOut.to);
					messageInfo.Add("From", messageOut.from);
					messageInfo.Add("Message", messageOut.message);
					messageInfo.Add("MessageType", messageOut.messageType);
					messageInfo.Add("MessageInfo", messageOut.messageInfo);
					messageInfo.Add("ValidityPeriod", messageOut.validityPeriod.ToString());
					messageInfo.Add("ConnectorName", messageOut.connectorName);
					try
					{
						// Stamped before the call so the stalled-send check below measures from
						// the handover.
						lastScriptingSendMessageTime = System.DateTime.Now;
						compiledScript.OnMessagePacket(messageInfo);
					}
					catch (Exception exception)
					{
						// send overall error
						messageOutResult = new MessageOutResultInfo();
						messageOutResult.recordId = messageOut.recordId;
						messageOutResult.statusCode = STATUSCODE_SENDERROR;
						messageOutResult.statusText = "Gateway.Error.Timeout";
						messageOutResult.messageType = messageOut.messageType;
						PostMessageOutResult(messageOutResult);
						statistics.failedMessages++;
						// post to eventlog
						PostEventLog(System.DateTime.Now, EventError, exception.Message, exception.ToString());
						//
						messageOut = null;
					}
					// fetch next pending message?
					if ((messageOut == null) && (Stopping == false))
					{
						// After a successful handover, messageOut stays set until the script posts
						// a result or dispatch packet, or a timeout clears it.
						messageOut = GetMessageOut();
						// if there are no messages pending, or all messages timed out..
						validMessage = (messageOut == null);
					}
				}
			}
			// check if there are statusupdaterequests
			// -----------
			statusUpdateRequest = GetStatusUpdateRequest();
			// At most one status request is forwarded per pass; the script answers later through
			// PostMessagePacket, if at all.
			if (statusUpdateRequest != null)
			{
				messageInfo = new Hashtable();
				messageInfo.Add("PacketName", "StatusRequest");
				messageInfo.Add("MessageId", statusUpdateRequest.messageId);
				try
				{
					compiledScript.OnMessagePacket(messageInfo);
				}
				catch (Exception exception)
				{
					// post to eventlog
					PostEventLog(System.DateTime.Now, EventError, exception.Message, exception.ToString());
				}
			}
			// check if the we are not sending by script for a too long period
			// ---------------------------------------------------------------
			if ((messageOut != null) && (IsTimeout(ref lastScriptingSendMessageTime, this.scriptingSendTimeout) == true))
			{
				// send overall error
				messageOutResult = new MessageOutResultInfo();
				messageOutResult.recordId = messageOut.recordId;
				messageOutResult.statusCode = STATUSCODE_SENDERROR;
				messageOutResult.statusText = "Gateway.Error.Timeout";
				messageOutResult.messageType = messageOut.messageType;
				PostMessageOutResult(messageOutResult);
				statistics.failedMessages++;
				//
				messageOut = null;
			}
		}

		/// <summary>
		/// Turns quiet-hour transitions into PauseSending and ResumeSending, then handles those
		/// flags the same way as host requests. SkipLog avoids a second log line when the
		/// transition was already logged. Both flags are reset even when scriptHasErrors skips the
		/// work.
		/// </summary>
		private void CheckPauseResume()
		{
			bool SkipLog = false;
			// pause/resume during quiet hours
			// --------------------------------------------------------------------------------
			if (IsQuietHour(quietHoursList) != isQuietHour)
			{
				// Flips only on a change, so pause or resume fires once per transition rather than
				// on every pass.
				isQuietHour = !isQuietHour;
				if (isQuietHour == true)
				{
					PauseSending = true;
					PostEventLog(System.DateTime.Now, EventWarning, "Quiet hours started, sending messages paused");
					if (TraceLogEnabled)
					{
						SaveTraceLogLine(System.DateTime.Now, TraceLogType.General, "Quiet hours started, sending messages paused");
					}
				}
				if (isQuietHour == false)
				{
					ResumeSending = true;
					PostEventLog(System.DateTime.Now, EventWarning, "Quiet hours ended, sending messages resumed");
					if (TraceLogEnabled)
					{
						SaveTraceLogLine(System.DateTime.Now, TraceLogType.General, "Quiet hours ended, sending messages resumed");
					}
				}
				SkipLog = true;
			}
			// pause sending if paused
			// --------------------------------------------------------------------------------
			if (PauseSending == true)
			{
				// if we have script errors no need stopping gateways since none are started
				if (scriptHasErrors == false)
				{
					// Zero capacity, pushed by UpdateMessageOutCapacity, stops the host from
					// handing over more messages. The messages already queued are then failed by
					// CleanupPendingMessageOutList.
					ConcurrentCalls = 0;
					// update message out capacity..
					UpdateMessageOutCapacity();
					//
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
					UpdateStatus(true, SendEnabled, ReceiveEnabled, gatewayStatus);
					//
					CleanupPendingMessageOutList();
					if (SkipLog == false)
					{
						PostEventLog(System.DateTime.Now, EventWarning, "Sending messages paused");
						if (TraceLogEnabled)
						{
							SaveTraceLogLine(System.DateTime.Now, TraceLogType.General, "Sending messages paused");
						}
					}
				}
				PauseSending = false;
			}
			// resume sending if resumed
			// --------------------------------------------------------------------------------
			if (ResumeSending == true)
			{
				// if we have script errors no need stopping gateways since none are started
				if (scriptHasErrors == false)
				{
					// Resume restores the configured batch size as the host's outgoing capacity.
					ConcurrentCalls = gatewayConfiguration.gatewayInfo.maximumBatchSize;
					// update message out capacity..
					UpdateMessageOutCapacity();
					//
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
					UpdateStatus(true, SendEnabled, ReceiveEnabled, gatewayStatus);
					if (SkipLog == false)
					{
						PostEventLog(System.DateTime.Now, EventWarning, "Sending messages resumed");
						if (TraceLogEnabled)
						{
							SaveTraceLogLine(System.DateTime.Now, TraceLogType.General, "Sending messages resumed");
						}
					}
				}
				ResumeSending = false;
			}
		}
		
		/// <summary>
		/// Compiles the database script stored under the configured name. Returns true only when
		/// compilation yields no entries, an IScript implementation is instantiated and its OnLoad
		/// returns normally. Failures are logged as one event whose detail lists each problem on
		/// its own indented line.
		/// </summary>
		private bool LoadScript()
		{
			bool isLoaded = false;
			CompilerResults results;
			String errorText = "";

			if (database == null)
			{
				return isLoaded;
			}
			results = CompileScript(database.GetScript(gatewayConfiguration.gatewayInfo.scriptName, ""), this.scriptInterfaceFileName, gatewayConfiguration.gatewayInfo.scriptLanguage);
			// CompilerResults.Errors also lists warnings, so a script with only warnings takes the
			// error branch too.
			if (results.Errors.Count == 0)
			{
				try
				{
					// Find the class in the assembly that implements
					// the IScript interface
					object t = FindInterface(results.CompiledAssembly, "WeldadorMessageServer.IScript");
					compiledScript = (IScript)t;
					if (compiledScript != null)
					{
						compiledScript.OnLoad(this);
						isLoaded = true;
					}
				}
				catch (System.Reflection.ReflectionTypeLoadException reflectionException)
				{
					// Assembly.GetTypes raises this with one loader exception per type that failed
					// to load, and all of them are joined into the event text.
					foreach (Exception exception in reflectionException.LoaderExceptions)
					{
						if (errorText.Length > 0)
						{
							errorText += "\r\n    ";
						}
						errorText += exception.Message;
					}
					PostEventLog(System.DateTime.Now, EventError, Resources.GetString("Gateway.Error.ScriptLoad"), Resources.GetString("Gateway.Error.ScriptLoad") + "\r\n    " + errorText);
				}
				catch (Exception exception)
				{
					PostEventLog(System.DateTime.Now, EventError, Resources.GetString("Gateway.Error.ScriptLoad"), Resources.GetString("Gateway.Error.ScriptLoad") + "\r\n    " + exception.ToString());
				}
			}
			else
			{
				foreach (CompilerError compilerError in results.Errors)
				{
					if (errorText.Length > 0)
					{
						errorText += "\r\n    ";
					}
					errorText += "Line " + compilerError.Line + ": " + compilerError.ErrorText;
				}
				PostEventLog(System.DateTime.Now, EventError, Resources.GetString("Gateway.Error.ScriptHasErrors"), Resources.GetString("Gateway.Error.ScriptHasErrors") + "\r\n    " + errorText);
			}
			return isLoaded;
		}

		private void UnloadScript()
		{	
			  // Lets the script release its resources. A throwing OnUnload is logged and does not
			  // stop the shutdown.
			  if (compiledScript != null)
			  {
				  try
				  {
					  compiledScript.OnUnload();
				  }
				  catch (Exception exception)
				  {
					PostEventLog(System.DateTime.Now, EventError, exception.Message, exception.ToString());
				  }
			  }
		}


		// callback function
		public void PostMessagePacket(Hashtable packet)
		{
			// Callback the script uses to talk to the gateway; PacketName selects the handling and
			// unknown names are ignored. Missing fields fall back to the defaults given to
			// GetHashtableValue.
			Hashtable outgoingPacket;
			MessageOutResultInfo messageOutResult;
			MessageInInfo messageIn;
			bool acceptMessage;

			string packetName = GetHashtableValue(packet, "PacketName", "");

			// is the message a 'DispatchMessage' message? If yes, post it to the gateway, don't log it
			if (packetName == "DispatchMessage")
			{
				// Hands the message back to the host for routing to the named gateway or backup
				// gateway. It frees the in-flight slot without posting a result or changing
				// statistics.
				MessageOutInfo messageOut = new MessageOutInfo();
				messageOut.recordId = GetHashtableValue(packet, "RecordId", "");
				messageOut.to = GetHashtableValue(packet, "To", "");
				messageOut.from = GetHashtableValue(packet, "From", "");
				messageOut.message = GetHashtableValue(packet, "Message", "");
				messageOut.messageType = GetHashtableValue(packet, "MessageType", "");
				messageOut.gateway = GetHashtableValue(packet, "Gateway", "");
				messageOut.backupGateway = GetHashtableValue(packet, "BackupGateway", "");

				// send the dispatched message
				PostDispatchMessageOut(messageOut);
				//
				this.messageOut = null;
			}
			else if (packetName == "MessageOutResult")
			{
				messageOutResult = new MessageOutResultInfo();
				messageOutResult.recordId = GetHashtableValue(packet, "RecordId", "");
				messageOutResult.pdu = GetHashtableValue(packet, "PDU", "");
				messageOutResult.messageId = GetHashtableValue(packet, "MessageId", "");
				messageOutResult.messageType = GetHashtableValue(packet, "MessageType", "");
				// MessageParts defaults to "1", SendTime to now, and ReceiveTime to
				// DateTime.MaxValue when the script gives none.
				messageOutResult.messageParts = GetHashtableValue(packet, "MessageParts", "1");
				messageOutResult.statusCode = GetHashtableValue(packet, "StatusCode", "");
				messageOutResult.statusText = GetHashtableValue(packet, "StatusText", "");
				messageOutResult.errorCode = GetHashtableValue(packet, "ErrorCode", "");
				messageOutResult.errorText = GetHashtableValue(packet, "ErrorText", "");
				messageOutResult.sendTime = GetHashtableValue(packet, "SendTime", System.DateTime.Now);
				messageOutResult.receiveTime = GetHashtableValue(packet, "ReceiveTime", System.DateTime.MaxValue);
				messageOutResult.sendStatusRequest = (GetHashtableValue(packet, "SendStatusRequest", "0") == "1");

				// update statistics
				int statusCode;
				try
				{
					// Example: "201" parses and counts as sent. "abc" fails to parse, is replaced
					// by the send-error code and treated as 300, so it counts as failed. Only 200
					// to 299 count as sent.
					statusCode = Convert.ToInt32(messageOutResult.statusCode);
				}
				catch
				{
					messageOutResult.statusCode = STATUSCODE_SENDERROR;
					statusCode = 300;
				}
				// set locals
				PostMessageOutResult(messageOutResult);
				// Frees the in-flight slot so StateMachine can hand over the next message.
				messageOut = null;
				// update statistics
				if ((statusCode >= 200) && (statusCode <= 299))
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
				messageOutResult = new MessageOutResultInfo();
				// A later status change for an already sent message, matched by MessageId rather
				// than RecordId; statistics stay unchanged.
				messageOutResult.messageId	= GetHashtableValue(packet, "MessageId", "");
				messageOutResult.statusCode	= GetHashtableValue(packet, "StatusCode", "");
				messageOutResult.statusText	= GetHashtableValue(packet, "StatusText", "");
				messageOutResult.errorCode	= GetHashtableValue(packet, "ErrorCode", "");
				messageOutResult.errorText	= GetHashtableValue(packet, "ErrorText", "");
				messageOutResult.receiveTime	= GetHashtableValue(packet, "ReceiveTime", System.DateTime.MaxValue);

				// normal update of message/
				PostMessageOutResultUpdate(messageOutResult);
			}
			// is the incoming packet a 'MessageIn' message?
			else if (packetName == "MessageIn")
			{
				if (ReceiveEnabled == true)
				{
					messageIn = new MessageInInfo();
					messageIn.to = GetHashtableValue(packet, "To", "");
					messageIn.from = GetHashtableValue(packet, "From", "");
					messageIn.message = GetHashtableValue(packet, "Message", "");
					messageIn.messageType = GetHashtableValue(packet, "MessageType", "");
					messageIn.messageId = GetHashtableValue(packet, "MessageId", "");
					messageIn.userId = GetHashtableValue(packet, "UserId", "");
					messageIn.connectorList = GetHashtableValue(packet, "ConnectorList", "");
					messageIn.pdu = GetHashtableValue(packet, "PDU", "");
					messageIn.sendTime = GetHashtableValue(packet, "SendTime", System.DateTime.Now);
					messageIn.receiveTime = GetHashtableValue(packet, "ReceiveTime", System.DateTime.MaxValue);
					try
					{
						// The message is accepted outright unless HTTP callbacks are enabled and
						// set to post incoming messages; in that case the callback's answer
						// decides. The event text below shows httpCallBacksMessageInResponse as
						// the outcome applied when the callback fails.
						acceptMessage = ((GlobalOptions.httpCallBacksPostMessageIn == false) || (GlobalOptions.httpCallbacksEnabled == false));
						if (acceptMessage == false)
						{
							acceptMessage = httpCallbacks.SendMessageInCallback(this.moduleName, messageIn, GlobalOptions.httpCallBacksMessageInResponse, true);
							if ((TraceLogEnabled == true) && (messageIn.httpCallbackInfo != "")) 
							{
								SaveTraceLogLine(System.DateTime.Now, TraceLogType.General, messageIn.httpCallbackInfo);
								SaveTraceLogLine(System.DateTime.Now, TraceLogType.General, "    query:     " + messageIn.httpCallbackQuery);
								SaveTraceLogLine(System.DateTime.Now, TraceLogType.General, "    result:    " + messageIn.httpCallbackResult);
								SaveTraceLogLine(System.DateTime.Now, TraceLogType.General, "    action:    " + (acceptMessage ? "message accepted" : "message blocked"));
							}
							if (messageIn.httpCallbackException != null)
							{
								string message = "HTTP callback 'message_in' failed, " + (GlobalOptions.httpCallBacksMessageInResponse ? "message accepted." : "message blocked.");
								PostEventLog(System.DateTime.Now, EventError, message, messageIn.httpCallbackException.ToString());
								if (TraceLogEnabled)
								{
									SaveTraceLogLine(System.DateTime.Now, TraceLogType.General, "    exception: " + message + " " + messageIn.httpCallbackException.Message);
								}
							}
						}
						if (acceptMessage == true)
						{
							PostMessageIn(messageIn);
							// update statistics
							statistics.receivedMessages++;
							PostStatistics(PluginData.SetStatisticsToXml(statistics));
						}
					}
					catch (Exception exception)
					{
						PostEventLog(System.DateTime.Now, EventError, exception.Message, exception.ToString());
						SaveTraceLogLine(System.DateTime.Now, TraceLogType.General, exception.Message);
					}
				}
				else
				{
					// With receiving disabled, the incoming message is dropped and only an event
					// is logged.
					PostEventLog(System.DateTime.Now, EventError, Resources.GetString("Error.ReceiveDisabled"));
				}
			}
			// is the incoming packet a 'EventLog' message?
			else if (packetName == "EventLog")
			{
				string eventMessage		= GetHashtableValue(packet, "EventMessage", "");
				string eventDescription	= GetHashtableValue(packet, "EventDescription", "");
				string eventType		= EventInformation;
				// EventType "1" gives a warning, "2" an error, and anything else information.
				if (GetHashtableValue(packet, "EventType", "") == "1")
				{
					eventType = EventWarning;
					}
				if (GetHashtableValue(packet, "EventType", "") == "2")
				{
					eventType = EventError;
				}
				PostEventLog(System.DateTime.Now, eventType, eventMessage, eventDescription);
			}
			// is the message an 'TraceLog' message?
			else if (packetName == "TraceLog")
			{
				string traceLogMessage	= GetHashtableValue(packet, "TraceLogMessage", "");
				string traceLogType		= GetHashtableValue(packet, "TraceLogType", "");
				TraceLogType logType	= TraceLogType.General;
				// TraceLogType "1" maps to Send, "2" to Receive, and anything else to General.
				if (traceLogType == "1")
				{
					logType = TraceLogType.Send;
				}
				if (traceLogType == "2")
				{
					logType = TraceLogType.Receive;
				}
				SaveTraceLogLine(System.DateTime.Now, logType, traceLogMessage);
			}
		}

		public CompilerResults CompileScript(String Source, String Reference, PluginData.ScriptLanguage scriptLanguage)
		{
			CodeDomProvider provider = null;

			// Only VisualBasic and CSharp map to a CodeDom provider.
			switch (scriptLanguage)
			{
				case PluginData.ScriptLanguage.VisualBasic:
					provider = new VBCodeProvider();
					break;
				case PluginData.ScriptLanguage.CSharp:
					provider = new CSharpCodeProvider();
					break;
			}
			return CompileScript(Source, Reference, provider);
		}

		/// <summary>
		/// Compiles the source in memory as a library that references the interface assembly plus
		/// the configured references. A reference found as a file in the entry assembly's folder is
		/// added by full path, for example "Helpers.dll" there. Any other name, such as
		/// "System.Xml.dll", is passed as given for the compiler to resolve.
		/// </summary>
		public CompilerResults CompileScript(String Source, String Reference, CodeDomProvider provider)
		{
			CompilerResults results;
			CompilerParameters parms;
			String tempFolder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

			parms = new CompilerParameters();

			parms.GenerateExecutable = false; 
			parms.GenerateInMemory = true;
			parms.IncludeDebugInformation = false;
			if (Reference != null && Reference.Length > 0)
			{
				parms.ReferencedAssemblies.Add(Reference);
			}
			foreach (String item in gatewayConfiguration.gatewayInfo.referenceList)
			{
				// if the file does exist, prepend the gateway file path to it..
				if (File.Exists(Path.Combine(tempFolder, item)) == true)
				{
					parms.ReferencedAssemblies.Add(Path.Combine(tempFolder, item));
				}
				else
				{
					// try to add the reference from the GAC
					parms.ReferencedAssemblies.Add(item);
				}
			}
			 
			results = provider.CompileAssemblyFromSource(parms, Source);

			return results;
		}

		/// <summary>
		/// Creates an instance of the first type, in GetTypes order, that implements the named
		/// interface, matching the name case-insensitively. CreateInstance needs a public
		/// parameterless constructor, and null is returned when no type matches.
		/// </summary>
		public static object FindInterface(Assembly DLL, string InterfaceName)
		{
			// create an instance of the first type that implements the interface
			foreach (Type type in DLL.GetTypes())
			{
				if (type.GetInterface(InterfaceName, true) != null)
				{
					return DLL.CreateInstance(type.FullName);
				}
			}
			return null;
		}
      	

		#region private data
		private Database database;
		private string gatewayId = "";
		private string gatewayName = "";
		/// <summary>
		/// Holds either a resource key from LoadConfiguration or translated text from
		/// CheckPauseResume.
		/// </summary>
		private string gatewayStatus = "";
		private PluginData.Gateway gatewayConfiguration = new PluginData.Gateway();
		private Weldador.HTTPCallbacks httpCallbacks;
		private bool scriptHasErrors = false;
		private PluginData.GatewayStatistics statistics = new PluginData.GatewayStatistics();
		private string pluginDataPath = "";
		private string scriptInterfaceFileName = "";
		/// <summary>
		/// The single message currently held by the script; null means StateMachine may fetch the
		/// next one.
		/// </summary>
		private MessageOutInfo messageOut = null;
		//
		private DateTime lastCleanupTime = System.DateTime.Now;
		private System.TimeSpan sendActivityTimeout = new System.TimeSpan(0, 2, 0);
		private bool isQuietHour = false;
		private System.TimeSpan callInterval = new System.TimeSpan(0, 1, 0);
		/// <summary>
		/// Quiet-hour entries parsed from the configuration and checked by IsQuietHour on every
		/// pass.
		/// </summary>
		private string[] quietHoursList = new string[0];
		//
		private System.DateTime lastScriptingSendMessageTime = System.DateTime.Now;
		/// <summary>
		/// Longest time a handed-over message may wait for a script result before StateMachine
		/// fails it.
		/// </summary>
		private System.TimeSpan scriptingSendTimeout = new System.TimeSpan(0, 2, 0);
		private WeldadorMessageServer.IScript compiledScript = null;
		#endregion
	}

}
