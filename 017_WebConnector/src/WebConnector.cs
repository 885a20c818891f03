/*
 * Runs a web connector as a plugin worker thread. The constructor reads the settings the host
 * passes in, and Run starts the plugin, loads the configuration, starts an HTTP or HTTPS listener
 * when one is enabled, then loops every 250 ms until Stopping is set. Each pass drains host
 * messages and calls StateMachine, which reloads a changed configuration, stores send results in
 * one database batch and then calls HandleMessageIn to route received messages to inboxes and to a
 * forward queue. LoadConfiguration must run before the handlers because it creates the Database
 * and the user list they read. The loop also retries a failed listener start once a minute and
 * runs log removal once a day; shutdown stops the listener, posts final statistics and calls
 * SetStopped.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Net.Sockets;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Security.Authentication;
using System.Net.Security;
using System.Threading;

using Weldador;
using HttpServer;
using HttpListener = HttpServer.HttpListener;

namespace WebConnector {
	/// <summary>
	/// This class implements the web connector.
	/// See Weldador API documentation for more information about the base class ConnectorPluginThread.
	/// </summary>
	public partial class WebConnector : ConnectorPluginThread {

		#region " Variables "

		// The fields are set to an empty string to avoid null strings, related to Designer generated code.
		private string connectorId = "";
		private string connectorName = "";
		private string connectorStatus = "";
		private string applicationName = "";
		private string programVersion = "";
		private string licenseInfo = "";
		/// <summary>
		/// Replaced as a whole by each LoadConfiguration call. Every option check in the loop and
		/// in the handlers reads the connectorInfo of whatever object is held here at that moment.
		/// </summary>
		private PluginData.Connector connectorConfiguration = new PluginData.Connector();
		/// <summary>
		/// Restored from the host in the constructor, then changed by the counters below. It is
		/// re-posted as XML after each change. Its webserverActive flag drives the listener retry
		/// in the main loop.
		/// </summary>
		private PluginData.ConnectorStatistics statistics = new PluginData.ConnectorStatistics();
		private PluginThread.LicenseType licenseType;

		private HttpListener httpListener;
		/// <summary>
		/// At first this holds the base folder from the host. LoadConfiguration then sets it to the
		/// per-connector folder and finally to the database file, e.g.
		/// &lt;base&gt;\Connector.7\WebConnector.sqlite for id 7.
		/// </summary>
		private string pluginDataPath = "";
		/// <summary>
		/// Keeps the unmodified base folder so a configuration reload builds its paths from here
		/// instead of nesting them under the previous database path.
		/// </summary>
		private string baseDataPath = "";
		/// <summary>
		/// Passed to the removal calls during daily maintenance. LoadConfiguration clears it to ""
		/// when saving removed log items is switched off.
		/// </summary>
		private string removedLogPath = "";
		private string htmlPath = "";
		private string userListFileName = "";
		private Database database;

		/// <summary>
		/// Together with the one-minute timeout below, this spaces out restart attempts for a
		/// listener that failed to start.
		/// </summary>
		private DateTime lastWebServerStartedCheck = DateTime.Now;
		private TimeSpan webServerStartedCheckTimeout = new TimeSpan(0, 1, 0);
		/// <summary>
		/// LoadStatistics overwrites this with the value saved in the statistics, and shutdown
		/// writes it back, so the daily schedule carries over across restarts.
		/// </summary>
		private DateTime lastDailyMaintenance = DateTime.Now;

		/// <summary>
		/// Holds Database.UserInfoRecord items. It is filled from the database only in multi-user
		/// mode and walked by the inbox-rule step in HandleMessageIn.
		/// </summary>
		private ArrayList userList = new ArrayList();
		/// <summary>
		/// The value -1 is what LoadConfiguration passes to the database calls when the Limit
		/// maintenance option is not selected. Otherwise this takes the per-user maximum from the
		/// configuration.
		/// </summary>
		private long inboxLimit = -1;
		private long sendLogLimit = -1;
		private HTTPCallbacks httpCallback;

		private DateTime sendStartTime = DateTime.Now;
		private DateTime lastGeneratedMessages = DateTime.Now - new TimeSpan(0, 10, 0);

		/// <summary>
		/// Set from the license in the constructor. Every license type other than Light turns it
		/// on.
		/// </summary>
		private bool multiUser;
		private OneApiRequestHandler oneApiRequestHandler;

		/// <summary>
		/// These are compared as strings against user record ids. "1" is the record that receives
		/// admin-account copies, and a user whose id equals guestId gets no role-based blocking.
		/// </summary>
		private string administratorId = "1";
		private string guestId = "-10";

		/// <summary>
		/// Start time of the current forward to the HTTP server. With the five-minute timeout, it
		/// acts as a watchdog for a forward that never completes.
		/// </summary>
		DateTime lastHttpClientSend = DateTime.Now;
		TimeSpan httpClientTimeout = new TimeSpan(0, 5, 0);
		/// <summary>
		/// Logins older than seven days are removed by daily maintenance.
		/// </summary>
		TimeSpan removeLoginsTimespan = new TimeSpan(7, 0, 0, 0);
		/// <summary>
		/// While this is true, HandleMessageIn starts no new forward. The shown code clears it only
		/// when the five-minute watchdog expires.
		/// </summary>
		private bool sendMessageInToHttpActive;
		/// <summary>
		/// Both hashes start as a fresh random lowercase GUID each time the connector is
		/// constructed.
		/// </summary>
		private string userListHash = System.Guid.NewGuid().ToString().ToLowerInvariant();
		private string publicContactListHash = System.Guid.NewGuid().ToString().ToLowerInvariant();
		#endregion

		#region " Constructor "

		/// <summary>
		/// Initializes the connector when the Weldador Server program starts.
		/// </summary>
		/// <remarks>
		/// Note: This operation is performed in the context of the parent thread, not the context of the worker thread.
		/// </remarks>
		public WebConnector(string connectorId, Hashtable configuration) : base(connectorId, "", configuration) {
			// Fifty is only a starting value until LoadConfiguration replaces it with
			// maximumBatchSize. The result capacity is set to int.MaxValue.
			this.ConcurrentCalls = 50;
			this.MessageOutResultCapacity = 2147483647;

			this.connectorId = connectorId;
			connectorName = GetHashtableValue(configuration, "ConnectorName", "");
			// moduleName is the name used in every event log and trace text below.
			moduleName = connectorName;
			this.Configuration = GetHashtableValue(configuration, "Configuration", "");

			pluginDataPath = GetHashtableValue(configuration, "pluginDataPath", "");
			baseDataPath = pluginDataPath;

			applicationName = GetHashtableValue(configuration, "ApplicationName", "");
			programVersion = GetHashtableValue(configuration, "ProgramVersion", "");

			string logFolderPath = GetHashtableValue(configuration, "LogFolderPath", "");

			this.licenseInfo = GetHashtableValue(configuration, "LicenseInfo", "");
			// The license decides multi-user mode. In single-user mode userList stays the empty
			// list it was created as.
			licenseType = PluginThread.GetLicenseType(licenseInfo);
			multiUser = (licenseType != PluginThread.LicenseType.Light);

			// An empty LogFolderPath leaves the trace folder at the base class default.
			if (logFolderPath != "")
				this.TraceLogFolderPath = logFolderPath;

			// The callback client is built once from the global options. StateMachine later pushes
			// changed options into it through ChangeSettings instead of creating a new one.
			this.httpCallback = new HTTPCallbacks(
				GlobalOptions.httpCallBacksWebPage,
				GlobalOptions.httpCallBacksUsePostMethod,
				GlobalOptions.httpCallBacksUseMinimalClient,
				GlobalOptions.httpCallBacksTimeout);

			// Restores the counters and the last maintenance time from the host's "Statistics"
			// entry.
			LoadStatistics(configuration);
		}
		#endregion

		#region " Main "

		/// <summary>
		/// This method is executed by the worker thread.
		/// </summary>
		public void Run() {

			#region " Startup "

			#region " PluginThread.Start() "

			// The base class startup runs first, before any configuration or network work.
			Start();

			#endregion

			// Used only to carry the listener flag across a statistics reset in the loop.
			bool webserverActive;
			// Startup failures are logged and the thread still enters the main loop. This lets the
			// listener retry and configuration reload recover later.
			try {

				#region " LoadConfiguration() "

				// <loadConfiguration>
				// .LoadConfiguration: Called at startup and when the configurationChanged()-event is raised.
				// The configuration of the child module is loaded and activated.
				// </loadConfiguration>

				LoadConfiguration();

				#endregion

				#region " UpdateStatus() "

				// <updateStatus frequentUpdate="No">
				// Use the .UpdateStatus() method to indicate the current status of this connector. 
				// The Plugin Host will update the statusbar of parent modules.
				// </updateStatus>

				UpdateStatus("Status", "Initializing");

				#endregion

				#region " Statistics "

				// Stays false until StartHttpServer succeeds, because that is where it is set to
				// true.
				this.statistics.webserverActive = false;
				#endregion

				#region " EventLog "

				// <eventLog>
				// .PostEventLog() is used to create a new event that will be showed to the user (E.g. displayed in the Event Viewer).
				// </eventLog>

				PostEventLog(DateTime.Now, EventInformation, "Web connector \"" + this.moduleName + "\" started.", "");

				#endregion

				#region " Custom Tracing "

				// <customTracing option="Optional">
				// The Weldador Server uses a set of conventions for tracing of module activities.
				// The trace files are saved in the same directory as the software event log.
				// If you want to add custom tracing, use the methods SaveTraceLogEntry or SaveTraceLogLine.
				// To check if Trace Logging is enabled by the user in the GUI options, check the property ThreadBase.TraceLogEnabled.

				if (TraceLogEnabled && connectorConfiguration.connectorInfo.sendMessageInToHttpServer) {
					SaveTraceLogLine(DateTime.Now, TraceLogType.General, "HTTP Client", "Web connector \"" + moduleName + "\" started.");
				}
				// </customTracing>
				#endregion

				#region " Client Connects "

				// <clientConnects2>
				// An connector can act as a client that connects to other server processes, or as a server
				// that listens for client connections.
				// </clientConnects2>

				if (connectorConfiguration.connectorInfo.httpServerEnabled) {
					// On failure StartHttpServer logs the error, leaves httpListener null and
					// leaves the flag false. The main loop then retries a minute later.
					StartHttpServer();
				}
				#endregion
			}
			catch (Exception ex) {
				PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
			}

			#region " Statistics "

			// <postStatistics status="Recommended">
			// Post the statistics message after the initialization to enable the connector GUI to present status information.
			// </postStatistics>

			PostStatistics(PluginData.SetStatisticsToXml(statistics));
			#endregion

			#region " UpdateStatus() "

			// <updateStatus frequentUpdate="No">
			// Use the .UpdateStatus() method to indicate the current status of this connector. 
			// The Plugin Host will update the statusbar of parent modules.
			// </updateStatus>

			if (connectorConfiguration.connectorInfo.httpServerEnabled && !statistics.webserverActive) {
				// The server is enabled but not listening, so the connector reports not ready with
				// sending off. Receive keeps its configured value.
				UpdateStatus(false, false, this.ReceiveEnabled, "HTTP server error");
			} else {
				UpdateStatus(true, this.SendEnabled, this.ReceiveEnabled, connectorStatus);
			}
			#endregion

			#endregion

			#region " Main Loop "

			
			// <mainLoop notes="Required">
			// The body of the server thread is a Do Until Stopping = True loop.
			// </mainLoop>

			#region " StateMachine "

			this.AcceptMessageIn = true;
			// Accepting is switched on only after startup and switched off again in cleanup. This
			// brackets the period in which GetMessageIn and GetMessageOutResult are drained.
			this.AcceptMessageOutResult = true;

			while (!Stopping) {

				try {
					#region " Handle Messages"

					// Host messages are processed before StateMachine, so a configuration change
					// they raise is applied in the same pass.
					HandleMessageListFromHost();

					#endregion

					#region " StateMachine "

					// Rule of thumb: If a section of the code can waist or block (a lot of) time, move it to this method.

					// To achieve optimal performance, you should minimize the time spent in the StateMachine() method.

					StateMachine();

					#endregion

					#region " Statistics "

					// A fresh statistics object replaces the counters, but the real listener state
					// is copied back. Otherwise the retry check below would treat a running server
					// as stopped and start it again.
					if (ClearStatistics) {
						webserverActive = this.statistics.webserverActive;
						this.statistics = new PluginData.ConnectorStatistics();
						this.statistics.webserverActive = webserverActive;
						PostStatistics(PluginData.SetStatisticsToXml(statistics));
						ClearStatistics = false;
					}
					#endregion

					#region " WebConnector "

					// After a failed start, the next attempt comes one minute later and then once
					// per minute until one succeeds. The status is then reported the same way as
					// at startup.
					if (!statistics.webserverActive && connectorConfiguration.connectorInfo.httpServerEnabled && IsTimeout(ref lastWebServerStartedCheck, webServerStartedCheckTimeout)) {
						StartHttpServer();
						if (connectorConfiguration.connectorInfo.httpServerEnabled && !statistics.webserverActive) {
							UpdateStatus(false, false, this.ReceiveEnabled, "HTTP server error");
						} else {
							UpdateStatus(true, this.SendEnabled, this.ReceiveEnabled, connectorStatus);
						}
						// The timestamp is taken after the attempt, so the one-minute gap counts
						// from when the attempt ended.
						this.lastWebServerStartedCheck = DateTime.Now;
					}
					// Maintenance runs only under the Remove option. OnDailyMaintenance checks the
					// same condition again.
					if (connectorConfiguration.connectorInfo.logMaintenanceType == PluginData.LogMaintenanceOptions.Remove
						&& IsTimeout(ref lastDailyMaintenance, oneDay)) {

						OnDailyMaintenance();
						this.lastDailyMaintenance = DateTime.Now;
					}
					#endregion

				}
				catch (System.Exception ex) {
					// This per-pass catch keeps the loop alive, so one failing pass does not end
					// the worker thread.
					PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
				}

				// The sleep limits the loop to at most four passes a second, which also bounds how
				// quickly new messages and results are picked up.
				Thread.Sleep(250);
			}
			#endregion

			#endregion

			#region " Cleanup "

			// <shutdown>
			// When the operator calls on Settings | Server Thread | Stop, the .Stopping flag is set
			// by the base class, and you'll typically want to close network connections.

			// The code in this method usually performs these steps (in this order): 
			// (1) Indicates that this plugin is not ready and cannot handle requests anymore
			// (2) Disconnects any connections to other computers (usually TCP or NAMPI)
			// (3) Resets status to "Not started"
			// (4) Post the statistics message to indicate not running
			// (5) Post an event message to the Event Viewer
			// (6) Shut down complete 
			// </shutdown>

			try {
				#region " StopHttpServer() "

				// httpListener is null when the server was never started or its start failed. In
				// that case there is nothing to stop.
				if(httpListener != null)			// Invoke the method StopHttpServer().
				{
					try
					{
						// StopHttpServer catches its own stop errors. The outer catch covers
						// anything else it throws.
						StopHttpServer();		
					}
					catch(Exception ex)
					{
						PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
					}
				}
				#endregion

				#region " UpdateStatus() "

				// <updateStatus frequentUpdate="No">
				// Use the .UpdateStatus() method to indicate the current status of this connector. 
				// The Plugin Host will update the statusbar of parent modules.
				// </updateStatus>

				AcceptMessageIn = false;
				// Accepting stops before the final status, so no new items are taken while
				// shutdown continues.
				AcceptMessageOutResult = false;

				UpdateStatus(false, false, false, "Initializing");
				#endregion

				#region " Statistics "

				// <postStatistics status="Recommended">
				// Post the statistics message after the initialization to enable the connector GUI to present status information.
				// </postStatistics>

				this.statistics.webserverActive = false;
				// Saving the maintenance time here lets LoadStatistics restore the daily schedule
				// on the next start.
				this.statistics.lastDailyMaintenance = lastDailyMaintenance;
				PostStatistics(PluginData.SetStatisticsToXml(statistics));
				#endregion

				#region " EventLog() "

				// <eventLog>
				// .PostEventLog() is used to create a new event that will be showed to the user (E.g. displayed in the Event Viewer).
				// </eventLog>

				PostEventLog(DateTime.Now, EventInformation, "Web connector \"" + this.moduleName + "\" stopped.", "");

				#endregion

				#region " Custom Tracing "

				// <customTracing option="Optional">
				// The Weldador Server uses a set of conventions for tracing of module activities.
				// The trace files are saved in the same directory as the software event log.
				// If you want to add custom tracing, use the methods SaveTraceLogEntry or SaveTraceLogLine.
				// To check if Trace Logging is enabled by the user in the GUI options, check the property ThreadBase.TraceLogEnabled.

				if (TraceLogEnabled && connectorConfiguration.connectorInfo.sendMessageInToHttpServer) {
					SaveTraceLogLine(DateTime.Now, TraceLogType.General, "HTTP Client", "Web connector \"" + moduleName + "\" stopped.");
				}
				// The HTTP Server trace line is written only when the server was enabled. This
				// mirrors the HTTP Client line above.
				if (TraceLogEnabled && connectorConfiguration.connectorInfo.httpServerEnabled) {
					SaveTraceLogLine(DateTime.Now, TraceLogType.General, "HTTP Server", "Web connector \"" + moduleName + "\" stopped.");
				}
				// </customTracing>
				#endregion

			}

			catch (System.Exception ex) {
				PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
			}
			// SetStopped runs after the catch, so the host is told the thread stopped even when
			// cleanup threw.
			SetStopped();
			UpdateStatus("Status", "Stopped");
			#endregion
		}
		#endregion

		#region " LoadConfiguration() "

		private void LoadConfiguration() {
			try {
				// Configuration holds the XML string set by the constructor. A parse failure skips
				// everything below and is only logged.
				this.connectorConfiguration = PluginData.GetConnectorConfigurationFromXml(Configuration);

				this.SendEnabled = this.connectorConfiguration.sendEnabled;
				this.ReceiveEnabled = this.connectorConfiguration.receiveEnabled;

				// The batch size from the configuration replaces the default of 50 set in the
				// constructor.
				this.ConcurrentCalls = this.connectorConfiguration.connectorInfo.maximumBatchSize;

				// The status text follows the two switches. For example, send on with receive off
				// gives Status.SendReady, and both off gives Status.NotActive.
				if (SendEnabled && ReceiveEnabled) {
					connectorStatus = Resources.GetString("Status.SendReceiveReady");
				} else if (SendEnabled) {
					connectorStatus = Resources.GetString("Status.SendReady");
				} else if (ReceiveEnabled) {
					this.connectorStatus = Resources.GetString("Status.ReceiveReady");
				} else {
					this.connectorStatus = Resources.GetString("Status.NotActive");
				}

				// The folder is named "Connector." plus the connector id. CreateDirectory does
				// nothing when the folder already exists, so reloads are harmless.
				pluginDataPath = Path.Combine(baseDataPath, "Connector." + this.connectorId);
				Directory.CreateDirectory(pluginDataPath);
				removedLogPath = Path.Combine(pluginDataPath, "Removed");
				Directory.CreateDirectory(removedLogPath);
				htmlPath = Path.Combine(pluginDataPath, "html");
				Directory.CreateDirectory(htmlPath);

				// The Removed folder is still created, but an empty path tells the removal calls
				// not to save removed items.
				if (!connectorConfiguration.connectorInfo.saveRemovedLogItems) {
					removedLogPath = "";
				}
				userListFileName = Path.Combine(pluginDataPath, "userlist.txt");
				// pluginDataPath is reused to hold the database file path. baseDataPath keeps the
				// original base for the next reload.
				pluginDataPath = Path.Combine(pluginDataPath, "WebConnector.sqlite");
				// A new Database object is created on every load. It is what OneApiRequestHandler
				// receives on the next server start.
				database = new Database(pluginDataPath);

				// In single-user mode the list is not reloaded and keeps its current contents.
				if(multiUser) {
					userList = database.GetUserList();
				}

				// The user list is written to userlist.txt on every load, including when the list
				// is empty.
				SaveUserListToFile(userList);

				this.TraceLogEnabled = this.connectorConfiguration.connectorInfo.logCommunicationToFile;

				// Only the Limit option passes real limits to the database calls. Every other
				// option passes -1.
				if (this.connectorConfiguration.connectorInfo.logMaintenanceType == PluginData.LogMaintenanceOptions.Limit) {
					this.inboxLimit = this.connectorConfiguration.connectorInfo.maxInboxRecordsPerUser;
					this.sendLogLimit = this.connectorConfiguration.connectorInfo.maxSendLogRecordsPerUser;
				} else {
					this.inboxLimit = -1;
					this.sendLogLimit = -1;
				}
			} catch (System.Exception ex) {
				// Fields assigned before the failing step keep their new values. The rest keep the
				// values from the previous load.
				PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
			}
		}

		private void LoadStatistics(Hashtable message) {
			try {
				// A missing or unparseable "Statistics" entry throws, and the empty catch leaves
				// the default statistics and the constructor-time maintenance time in place.
				statistics = PluginData.GetStatisticsFromXml(GetHashtableValue(message, "Statistics", ""));
                this.lastDailyMaintenance = this.statistics.lastDailyMaintenance;
			} catch { }
		}
		#endregion

		#region " StateMachine() "

		private void StateMachine() {

			#region " Process Configuration Changes"
			// A changed configuration is reloaded first, so the result and message handling below
			// use the new settings.
			if (ConfigurationChanged) {
				LoadConfiguration();
				UpdateStatus(true, this.SendEnabled, this.ReceiveEnabled, connectorStatus);
			}
			#endregion

			#region " Check httpCallback settings "
			// Only the callback client's settings are replaced, so it keeps being the same object.
			if (GlobalOptionsChanged) {
				httpCallback.ChangeSettings(
					GlobalOptions.httpCallBacksWebPage,
					GlobalOptions.httpCallBacksUsePostMethod,
					GlobalOptions.httpCallBacksUseMinimalClient,
					GlobalOptions.httpCallBacksTimeout);
			}
			#endregion

			#region " Handle MessageOutResults"

			try {
				bool saved = false;
				MessageOutResultInfo messageOutResultInfo;
				Database.MessageOutRecord messageOutState;
				ArrayList messageOutStateList = new ArrayList();

				// Drains every queued send result until GetMessageOutResult returns null. All of
				// them are gathered for one database write.
				for (
					messageOutResultInfo = GetMessageOutResult();
					messageOutResultInfo != null;
					messageOutResultInfo = GetMessageOutResult()) {

					try {
						#region " SendMessageLogCallback "
						// Callbacks need three switches at once: the connector option, the global
						// enable and the global message-log option.
						if (connectorConfiguration.connectorInfo.enableHttpCallBacks
							&& GlobalOptions.httpCallbacksEnabled
							&& GlobalOptions.httpCallBacksPostMessageLog) {
							try {
								// A result flagged as an update goes to the update callback. Any
								// other result goes to the message-log callback together with its
								// userId.
								if (messageOutResultInfo.update) {
									httpCallback.SendMessageLogUpdateCallback(this.moduleName, messageOutResultInfo, true, true);
								} else
									httpCallback.SendMessageLogCallback(this.moduleName, messageOutResultInfo.userId, messageOutResultInfo, true, true);
								// Callback details are traced only when the callback filled in
								// httpCallbackInfo.
								if (TraceLogEnabled && messageOutResultInfo.httpCallbackInfo != "") {
									SaveTraceLogLine(DateTime.Now, TraceLogType.General, "HTTP Server", messageOutResultInfo.httpCallbackInfo);
									SaveTraceLogLine(DateTime.Now, TraceLogType.General, "HTTP Server", "    query:  " + messageOutResultInfo.httpCallbackQuery);
									SaveTraceLogLine(DateTime.Now, TraceLogType.General, "HTTP Server", "    result: " + messageOutResultInfo.httpCallbackResult);
								}
							} catch (System.Exception ex) {
								// A failed callback is logged, and the result is still stored and
								// counted below.
								PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
								if (TraceLogEnabled) {
									SaveTraceLogLine(DateTime.Now, TraceLogType.General, "HTTP Server", ex.Message);
								}
							}
						}
						#endregion

						#region " state "

						messageOutState = new Database.MessageOutRecord();

						messageOutState.message = messageOutResultInfo.message;
						messageOutState.messageId = messageOutResultInfo.messageId;
						messageOutState.messageType = messageOutResultInfo.messageType;
						messageOutState.messageParts = Convert.ToInt64(messageOutResultInfo.messageParts);
						// The record's messageGuid is taken from the result's userInfo field.
						messageOutState.messageGuid = messageOutResultInfo.userInfo;
						messageOutState.statusCode = Convert.ToInt64(messageOutResultInfo.statusCode);
						messageOutState.statusText = messageOutResultInfo.statusText;
						messageOutState.resultTrace = messageOutResultInfo.resultTrace;
						messageOutState.errorCode = messageOutResultInfo.errorCode;
						messageOutState.errorText = messageOutResultInfo.errorText;
						messageOutState.gatewayName = messageOutResultInfo.gatewayName;
						messageOutState.pdu = messageOutResultInfo.pdu;
						messageOutState.sendTime = messageOutResultInfo.sendTime;
						messageOutState.receiveTime = messageOutResultInfo.receiveTime;
						messageOutState.userId = messageOutResultInfo.userId;
						messageOutState.update = messageOutResultInfo.update;

						messageOutStateList.Add(messageOutState);
						// saved is set as soon as one record is queued. This later triggers a
						// single PostMessageOutResultHandled.
						saved = true;

						// Update results are not counted. Status codes 200 to 299 count as sent
						// and any other code counts as failed, so 202 is sent and 500 is failed.
						if (!messageOutResultInfo.update) {
							if (Convert.ToInt64(messageOutResultInfo.statusCode) >= 200 && Convert.ToInt64(messageOutResultInfo.statusCode) <= 299) {
								statistics.sentMessages++;
								PostStatistics(PluginData.SetStatisticsToXml(statistics));
							} else {
								statistics.failedMessages++;
								PostStatistics(PluginData.SetStatisticsToXml(statistics));
							}
						}
						#endregion
					}
					catch (System.Exception ex) {
						// A result that throws is logged and skipped, and draining continues with
						// the next result.
						PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
					}
				}
				
				try {
					if (messageOutStateList.Count > 0) {
						// One batch write for all results of this pass, using the send-log limit
						// from LoadConfiguration.
						database.UpdateMessageOutStatusList(messageOutStateList, sendLogLimit);
					}
				}
				catch (System.Exception ex) {
					PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
				}

				// The host is told once per pass. This still happens when the database write above
				// failed, because that write has its own catch.
				if (saved) {
					PostMessageOutResultHandled();
				}
			}
			catch (System.Exception ex) {
				PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
			}
			#endregion

			// Received messages are handled after the send results in every pass.
			HandleMessageIn();
		}
		#endregion

		#region " OnDailyMaintenance() "

		private void OnDailyMaintenance() {
			// The option is checked again here so this method does nothing unless the Remove
			// option is selected.
			if (connectorConfiguration.connectorInfo.logMaintenanceType == PluginData.LogMaintenanceOptions.Remove) {
				long count;
				string message;

				#region " Remove Old Message Out Records "
				try {
					// The cutoff is now minus removeLogItemsTimespan; with a 30-day span, send-log
					// records older than 30 days are removed. An empty removedLogPath means they
					// are not saved.
					count = database.RemoveOldMessageOutRecords(DateTime.Now.Subtract(connectorConfiguration.connectorInfo.removeLogItemsTimespan), removedLogPath);
					if (count > 0) {
						message = string.Format("Web Connector daily maintenance: {0} records removed from the send log.", count.ToString());
						PostEventLog(DateTime.Now, EventInformation, message, "");
					}
				}
				catch (System.Exception ex) {
					PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
				}
				#endregion

				#region " Remove Old Message In Records "
				try {
					// Inbox records use the same cutoff and removed-items path as the send log. A
					// failure here does not stop the login cleanup below.
					count = database.RemoveOldMessageInRecords(DateTime.Now.Subtract(connectorConfiguration.connectorInfo.removeLogItemsTimespan), removedLogPath);
					if (count > 0) {
						message = string.Format("Web Connector daily maintenance: {0} records removed from the inboxes.", count.ToString());
						PostEventLog(DateTime.Now, EventInformation, message, "");
					}
				}
				catch (System.Exception ex) {
					PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
				}
				#endregion

				#region " Remove Old Logins "
				try {
					// Uses the fixed seven-day span, not the configured removal span.
					database.RemoveOldLogins(DateTime.Now.Subtract(removeLoginsTimespan));
				}
				catch (System.Exception ex) {
					PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
				}
				#endregion
			}
		}
		#endregion

		#region " HandleMessageIn() "

		private void HandleMessageIn() {
			// userId is shared by all routing steps. Each step resets or overwrites it before use.
			bool saved;
			MessageInInfo messageInInfo;
			bool httpCallbackUserVerification;
			Hashtable processed;
			ArrayList messageInStateList = new ArrayList();
			ArrayList messageForwardInStateList = new ArrayList();
			Database.MessageInRecord messageInState;
			string userId = null;
			bool messageInHandled;
			bool blocked;
			Database.SendSMSHistoryRecord sendRecord;
			bool userVerified;
			bool includeUserPublicNumbers;
			bool includeUserPrivateNumbers;
			// Filled by GetValidNumberListFromContacts through ref. A non-empty list drops the
			// recipient under consideration.
			ArrayList notValidList = new ArrayList();
			XmlTextReader reader;
			int depth;

			#region " Process MessageIn"
			try {
				// User verification needs both the global callback switch and the connector's own
				// option.
				httpCallbackUserVerification = (GlobalOptions.httpCallbacksEnabled 
					&& connectorConfiguration.connectorInfo.httpServerApiHttpCallbackUserVerification);

				saved = false;
				for (
					messageInInfo = GetMessageIn();
					messageInInfo != null;
					messageInInfo = GetMessageIn()) {

					// processed maps user ids that already got a copy of this message. It stops
					// duplicate inbox copies across the routing steps below.
					messageInHandled = false;
					processed = new Hashtable();

					#region "Forward message"
					try {
						// The forward copy has no userId, and it carries the configured retry
						// count for the HTTP client.
						if (connectorConfiguration.connectorInfo.sendMessageInToHttpServer) {
							messageInState = new Database.MessageInRecord();

							messageInState.from = messageInInfo.from;
							messageInState.to = messageInInfo.to;
							messageInState.message = messageInInfo.message;
							messageInState.messageId = messageInInfo.messageId;
							// Every copy, forward or inbox, gets its own new GUID.
							messageInState.messageGuid = System.Guid.NewGuid().ToString().ToLowerInvariant();
							messageInState.messageType = messageInInfo.messageType;
							messageInState.messagePart = messageInInfo.messagePart;
							messageInState.receivedMessageParts = messageInInfo.receivedMessageParts;
							messageInState.totalMessageParts = messageInInfo.totalMessageParts;
							messageInState.statusString = messageInInfo.statusString;
							messageInState.smsc = messageInInfo.smsc;
							messageInState.pdu = messageInInfo.pdu;
							messageInState.sendTime = messageInInfo.sendTime;
							messageInState.receiveTime = messageInInfo.receiveTime;
							messageInState.gatewayId = messageInInfo.gatewayId;
							messageInState.gatewayName = messageInInfo.gatewayName;
							messageInState.maxForwardAttempts = connectorConfiguration.connectorInfo.httpClientMaximumRetries;

							messageForwardInStateList.Add(messageInState);
						}
					} catch (System.Exception ex) {
						PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
					}
					#endregion

					#region "Process messages for single users"
					Database.UserInfoRecord userInfo;
					try {
						// Looks up the user attached to the incoming message. That user gets a
						// copy only when user verification is on.
						userInfo = database.GetLoginUserInfo(messageInInfo.userId);
						if (userInfo != null) {
							userId = userInfo.recordId.ToString();

							if (httpCallbackUserVerification) {
								if (!string.IsNullOrEmpty(userId) && !processed.ContainsKey(userId)) {
									messageInState = new Database.MessageInRecord();

									messageInState.from = messageInInfo.from;
									messageInState.to = messageInInfo.to;
									messageInState.message = messageInInfo.message;
									messageInState.messageId = messageInInfo.messageId;
									messageInState.messageGuid = System.Guid.NewGuid().ToString().ToLowerInvariant();
									messageInState.messageType = messageInInfo.messageType;
									messageInState.messagePart = messageInInfo.messagePart;
									messageInState.receivedMessageParts = messageInInfo.receivedMessageParts;
									messageInState.totalMessageParts = messageInInfo.totalMessageParts;
									messageInState.statusString = messageInInfo.statusString;
									messageInState.smsc = messageInInfo.smsc;
									messageInState.pdu = messageInInfo.pdu;
									messageInState.sendTime = messageInInfo.sendTime;
									messageInState.receiveTime = messageInInfo.receiveTime;
									messageInState.gatewayId = messageInInfo.gatewayId;
									messageInState.gatewayName = messageInInfo.gatewayName;
									messageInState.userId = userId;

									messageInStateList.Add(messageInState);
									processed.Add(userId, "");
									messageInHandled = true;
								}
							}
						}

						// Reply routing finds an earlier send to this sender's number within the
						// expiry span. It then reads the UserId stored in that send's UserInfo
						// XML.
						if (connectorConfiguration.connectorInfo.messageInReplyToUserEnabled) {
							userId = null;
							sendRecord = database.GetSendSMSHistoryRecord(messageInInfo.from, DateTime.Now.Subtract(connectorConfiguration.connectorInfo.messageInReplyToUserExpiresTimeSpan));
							if (sendRecord != null) {
								try {
									reader = new XmlTextReader(new StringReader(sendRecord.userInfo));
									while (reader.Read()) {
										if (reader.Name == "UserInfo") {
											// The inner loop reads until it returns to the
											// UserInfo element's depth, i.e. its end tag. If
											// several UserId elements appear, the last one wins.
											depth = reader.Depth;
											reader.Read();

											#region " UserInfo section "
											while (reader.Depth != depth) {
												if (reader.Name == "UserId") {
													userId = reader.ReadString();
												}
												reader.Read();
											}
											#endregion
										}
									}

									// A user who already got a copy through verification is
									// skipped here. For example, if user 5 was added above, a
									// reply match to 5 adds nothing.
									if (userId != null && !processed.ContainsKey(userId)) {
										messageInState = new Database.MessageInRecord();

										messageInState.from = messageInInfo.from;
										messageInState.to = messageInInfo.to;
										messageInState.message = messageInInfo.message;
										messageInState.messageId = messageInInfo.messageId;
										messageInState.messageGuid = System.Guid.NewGuid().ToString().ToLowerInvariant();
										messageInState.messageType = messageInInfo.messageType;
										messageInState.messagePart = messageInInfo.messagePart;
										messageInState.receivedMessageParts = messageInInfo.receivedMessageParts;
										messageInState.totalMessageParts = messageInInfo.totalMessageParts;
										messageInState.statusString = messageInInfo.statusString;
										messageInState.smsc = messageInInfo.smsc;
										messageInState.pdu = messageInInfo.pdu;
										messageInState.sendTime = messageInInfo.sendTime;
										messageInState.receiveTime = messageInInfo.receiveTime;
										messageInState.gatewayId = messageInInfo.gatewayId;
										messageInState.gatewayName = messageInInfo.gatewayName;
										messageInState.userId = userId;

										messageInStateList.Add(messageInState);
										processed.Add(userId, "");
										messageInHandled = true;
									}
								} catch (System.Exception ex) {
									// Unreadable UserInfo XML is logged as information and only
									// skips reply routing for this message.
									PostEventLog(DateTime.Now, EventInformation, ex.Message, ex.ToString());
								}
							}
						}
					} catch (System.Exception ex) {
						PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
					}
					#endregion

					#region " Process messages for multi users "
					// Each user's inbox rules are checked in turn. A user is picked only when one
					// of their rules has a Type element with the text "All".
					if (connectorConfiguration.connectorInfo.enableUserInboxRules) {
						foreach (Database.UserInfoRecord user in userList) {
							try {
								userId = null;

								#region " Check User Inbox Rules For All "
								if (user.inboxRules != "") {
									reader = new XmlTextReader(new StringReader(user.inboxRules));
									while (reader.Read()) {
										if (reader.Name == "Rule") {
											depth = reader.Depth;
											reader.Read();

											#region " Rule section "
											while (reader.Depth != depth) {
												if (reader.Name == "Type" && reader.ReadString() == "All") {
													userId = user.recordId.ToString();
												}
												reader.Read();
											}
											#endregion
										}
									}
								}
								#endregion

								// In multi-user mode every id other than the guest id gets the
								// blocking and private-contact options of its role. Roles other
								// than Administrator and Supervisor use the User options.
								if (multiUser && userId != guestId) {
									userVerified = true;
									if (user.userType == "Administrator") {
										includeUserPrivateNumbers = connectorConfiguration.connectorInfo.usersAdminManagePrivateContacts;
										blocked = connectorConfiguration.connectorInfo.usersAdminBlockUnknownReceivedNumbers;
									} else if (user.userType == "Supervisor") {
										includeUserPrivateNumbers = connectorConfiguration.connectorInfo.usersSuperManagePrivateContacts;
										blocked = connectorConfiguration.connectorInfo.usersSuperBlockUnknownReceivedNumbers;
									} else {
										includeUserPrivateNumbers = connectorConfiguration.connectorInfo.usersUserManagePrivateContacts;
										blocked = connectorConfiguration.connectorInfo.usersUserBlockUnknownReceivedNumbers;
									}
								} else {
									// In single-user mode, or for the guest id, no blocking
									// applies, and the number check is never run.
									includeUserPrivateNumbers = true;
									userVerified = false;
									blocked = false;
								}

								#region " Check blockUnknownReceivedNumbers "
								// When blocking is on, the sender's number is checked against the
								// user's contacts. Any not-valid entry removes this user as a
								// recipient.
								if (blocked) {
									ArrayList numberList = new ArrayList();
									Database.ContactRecord contact = new Database.ContactRecord();

									contact.number = messageInInfo.from;
									numberList.Add(contact);

									database.GetValidNumberListFromContacts(userId, numberList, ref notValidList, includeUserPrivateNumbers, userVerified);
									if (notValidList.Count > 0) {
										userId = null;
									}
								}
								#endregion

								// Applies the same duplicate check as the other steps, so a user
								// picked twice gets one copy.
								if (userId != null && !processed.ContainsKey(userId)) {
									messageInState = new Database.MessageInRecord();

									messageInState.from = messageInInfo.from;
									messageInState.to = messageInInfo.to;
									messageInState.message = messageInInfo.message;
									messageInState.messageId = messageInInfo.messageId;
									messageInState.messageGuid = System.Guid.NewGuid().ToString().ToLowerInvariant();
									messageInState.messageType = messageInInfo.messageType;
									messageInState.messagePart = messageInInfo.messagePart;
									messageInState.receivedMessageParts = messageInInfo.receivedMessageParts;
									messageInState.totalMessageParts = messageInInfo.totalMessageParts;
									messageInState.statusString = messageInInfo.statusString;
									messageInState.smsc = messageInInfo.smsc;
									messageInState.pdu = messageInInfo.pdu;
									messageInState.sendTime = messageInInfo.sendTime;
									messageInState.receiveTime = messageInInfo.receiveTime;
									messageInState.gatewayId = messageInInfo.gatewayId;
									messageInState.gatewayName = messageInInfo.gatewayName;
									messageInState.userId = userId;

									messageInStateList.Add(messageInState);
									processed.Add(userId, "");
									messageInHandled = true;
								}
							}
							catch (System.Exception ex) {
								PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
							}
						}
					}
					#endregion

					#region " Process messages to admin account"
					try {
						// The admin copy is made when "always" is set, or when no earlier step
						// delivered the message to a user.
						if (connectorConfiguration.connectorInfo.saveMessageInToAdminAccount) { // Save all is true or no other candidates in this list have been processed
							if (connectorConfiguration.connectorInfo.saveMessageInToAdminAccountAlways || !messageInHandled) {
								if (multiUser) {
									userVerified = true;
									includeUserPrivateNumbers = connectorConfiguration.connectorInfo.usersAdminManagePrivateContacts;
									blocked = connectorConfiguration.connectorInfo.usersAdminBlockUnknownReceivedNumbers;
								} else {
									includeUserPrivateNumbers = true;
									userVerified = false;
									blocked = false;
								}

								// The admin copy goes to the fixed administrator record id,
								// subject to the admin blocking option in multi-user mode.
								userId = administratorId;

								#region " Check blockUnknownReceivedNumbers "
								if (blocked) {
									ArrayList numberList = new ArrayList();
									Database.ContactRecord contact = new Database.ContactRecord();

									contact.number = messageInInfo.from;
									numberList.Add(contact);

									database.GetValidNumberListFromContacts(userId, numberList, ref notValidList, includeUserPrivateNumbers, userVerified);
									if (notValidList.Count > 0) {
										userId = null;
									}
								}
								#endregion

								// If user 1 already got a copy through an inbox rule, no second
								// admin copy is added.
								if (userId != null && !processed.ContainsKey(userId)) {
									messageInState = new Database.MessageInRecord();

									messageInState.from = messageInInfo.from;
									messageInState.to = messageInInfo.to;
									messageInState.message = messageInInfo.message;
									messageInState.messageId = messageInInfo.messageId;
									messageInState.messageGuid = System.Guid.NewGuid().ToString().ToLowerInvariant();
									messageInState.messageType = messageInInfo.messageType;
									messageInState.messagePart = messageInInfo.messagePart;
									messageInState.receivedMessageParts = messageInInfo.receivedMessageParts;
									messageInState.totalMessageParts = messageInInfo.totalMessageParts;
									messageInState.statusString = messageInInfo.statusString;
									messageInState.smsc = messageInInfo.smsc;
									messageInState.pdu = messageInInfo.pdu;
									messageInState.sendTime = messageInInfo.sendTime;
									messageInState.receiveTime = messageInInfo.receiveTime;
									messageInState.gatewayId = messageInInfo.gatewayId;
									messageInState.gatewayName = messageInInfo.gatewayName;
									messageInState.userId = userId;

									messageInStateList.Add(messageInState);
									processed.Add(userId, "");
								}
							}
						}
					}
					catch (System.Exception ex) {
						PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
					}
					#endregion
					
					// Every drained message is counted as received, even when no inbox copy was
					// made.
					saved = true;
					statistics.receivedMessages++;
					PostStatistics(PluginData.SetStatisticsToXml(statistics));
				}

				if (messageInStateList.Count > 0) {
					// All inbox copies of this pass are written in one batch, with the per-user
					// inbox limit.
					database.AddMessageInRecordList(messageInStateList, this.inboxLimit);
				}
				if (messageForwardInStateList.Count > 0) {
					database.AddMessageInForwardRecordList(messageForwardInStateList);
				}

				if (saved) {
					// The host is told once, after both batch writes.
					PostMessageInHandled();
				}
			}
			catch (System.Exception ex) {
				PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
			}
			#endregion

			#region " Process MessageInForwardQueue"

			try {
                // If a forward is still flagged active after five minutes, the flag is cleared and
                // a timeout event is logged, so forwarding can start again.
                if (sendMessageInToHttpActive && IsTimeout(ref lastHttpClientSend, httpClientTimeout)) {
					sendMessageInToHttpActive = false;
					PostEventLog(DateTime.Now, EventError, Resources.GetString("HTTPClient.SendTimeout"), "");
				}
				// At most one forward runs at a time. A new one starts only when none is active
				// and the database reports queued records.
				if (!sendMessageInToHttpActive && database.MessageInForwardRecordAvailable) {
                    SendMessageInToHttpServerAsync();
					// The watchdog's five minutes count from when this send was started.
					lastHttpClientSend = DateTime.Now;
				}
			} catch (System.Exception ex) {
				PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
			}
			#endregion
		}
		#endregion

		#region " StartHttpServer() "

		/// <summary>
		/// Start listening on the TCP port specified in the Web connector options.
		/// </summary>
		private bool StartHttpServer() {
			// The result is true only when the listener started and the request handler was
			// created.
			bool bResult = false;

			X509Certificate2 certificate;
			string prefix = "";
			IPAddress ipAddress = IPAddress.Any;
			try {
				// A configured address is used only if it matches a unicast address of some local
				// adapter. Otherwise, or when it is empty, the listener binds to all addresses.
				if (connectorConfiguration.connectorInfo.httpServerIpNumber.Trim() != "") {
					IPInterfaceProperties iphostentry;
					foreach (NetworkInterface adapters in NetworkInterface.GetAllNetworkInterfaces()) {
						iphostentry = adapters.GetIPProperties();
						foreach (UnicastIPAddressInformation ipInfo in iphostentry.UnicastAddresses) {
							if (ipInfo.Address.ToString() == connectorConfiguration.connectorInfo.httpServerIpNumber) {
								ipAddress = IPAddress.Parse(connectorConfiguration.connectorInfo.httpServerIpNumber);
							}
						}
					}
				}
			} catch (System.Exception ex) {
				// An error while scanning the adapters falls back to binding on all addresses, and
				// startup continues.
				ipAddress = IPAddress.Any;
				PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
			}

			try {
				// An existing certificate file switches the listener to HTTPS. A missing or empty
				// path gives plain HTTP.
				if (File.Exists(connectorConfiguration.connectorInfo.httpServerSslCertificate)) {
					 certificate = new X509Certificate2(
						connectorConfiguration.connectorInfo.httpServerSslCertificate, 
						connectorConfiguration.connectorInfo.httpServerCertificatePassword);
 
					// The allowed SSL protocols are the process-wide ServicePointManager setting,
					// cast to SslProtocols.
					httpListener = HttpListener.Create(
						ipAddress, // Any for all IP addresses.
						connectorConfiguration.connectorInfo.httpServerPort,
						certificate,
						null,
						(SslProtocols)ServicePointManager.SecurityProtocol,
						false);

					prefix = "https://{0}:{1}";
				} else {
					httpListener = HttpListener.Create(
						ipAddress, // Any for all IP addresses.
						connectorConfiguration.connectorInfo.httpServerPort);

					prefix = "http://{0}:{1}";
				}

				// The handler is attached before Start, so requests received right after listening
				// begins are delivered.
				this.httpListener.RequestReceived += OnRequest;

				// Start listening.
				httpListener.Start(connectorConfiguration.connectorInfo.httpServerBacklog);

				statistics.websiteUrl = string.Format(prefix, Dns.GetHostName(), connectorConfiguration.connectorInfo.httpServerPort);

				PostEventLog(DateTime.Now, EventInformation, string.Format(Resources.GetString("HTTPListener.Started"), Dns.GetHostName(), connectorConfiguration.connectorInfo.httpServerPort), "");
                if (TraceLogEnabled) {
                    SaveTraceLogLine(DateTime.Now, TraceLogType.General, "HTTP Server", "Web connector \"" + moduleName + "\" started.");
                }

				// The flag is set only after Start succeeded. This is what stops the main loop's
				// retry.
				statistics.webserverActive = true;
                PostStatistics(PluginData.SetStatisticsToXml(statistics));

				// A new request handler is created on each successful start with the database and
				// options current at that time.
				oneApiRequestHandler = new OneApiRequestHandler(database, connectorConfiguration.connectorInfo, multiUser);

				bResult = true;
			}
			catch (System.Exception ex) {
				try {
					// A listener created but not started is stopped and then dropped. This leaves
					// httpListener null so shutdown skips it.
					if(httpListener != null) {
						httpListener.Stop();
					}
				} catch{}
				httpListener = null;
				PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
			}

			return bResult;
		}
		#endregion

		#region " StopHttpServer() "
		/// <summary>
		/// Stops listening for connections and closes all current connections
		/// </summary>
		private void StopHttpServer() {
			// Close the server.
			try {
				// Stop errors are logged. The field is then cleared in every case, so later checks
				// in Run treat the server as gone.
				if(httpListener != null) {
					httpListener.Stop();
				}
			}
			catch (System.Exception ex) {
				PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
			}

			// Ignore subsequent requests to shut down the server.
			httpListener = null;
		}
		#endregion
	}
}
