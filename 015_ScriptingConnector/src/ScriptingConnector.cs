/*
 * Runs a user-written C# or Visual Basic script as a message connector. The script source is kept
 * in a per-connector ScriptingConnector.sqlite database, compiled in memory against
 * PluginInterface.dll and the configured references, and the first type implementing IScript is
 * instantiated and handed this object as its IScriptHost. Run drives the lifetime:
 * LoadConfiguration, then LoadScript, then a polling loop that passes outgoing-message results and
 * incoming messages to the script as Hashtable packets and counts them. The script calls back
 * through PostMessagePacket to send messages, which must pass an optional HTTP callback and a
 * number whitelist, or to write event and trace log entries. LoadConfiguration must run before
 * LoadScript, because it opens the database and sets the script name, language and references that
 * compilation reads.
 */
using System;
using System.IO;
using System.Collections;
using System.Threading;
using System.Reflection;
using System.Windows.Forms;
using System.CodeDom;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
using Microsoft.VisualBasic;

using WeldadorMessageServer;
using Weldador;

namespace ScriptingConnector
{
    /// <summary>
    /// Run is the connector's worker loop, and this same object is the IScriptHost the compiled
    /// script calls back into.
    /// </summary>
    public class ScriptingConnector : Weldador.ConnectorPluginThread, IScriptHost
    {
        private string connectorId = "";                        // connector id
        private string connectorName = "";                      // connector name
        private string connectorStatus = "";                    // connector status text for plugin list
        /// <summary>
        /// Replaced by the parsed Configuration XML in LoadConfiguration; until then it holds a
        /// default-constructed object.
        /// </summary>
        private PluginData.Connector connectorConfiguration = 
            new PluginData.Connector();
        private PluginData.ConnectorStatistics statistics = 
            new PluginData.ConnectorStatistics();              // statistics
        private string pluginDataPath = "";                     // connector file path
        /// <summary>
        /// Full path of PluginInterface.dll in the entry assembly's folder; it is always passed to
        /// the compiler so scripts can implement IScript.
        /// </summary>
        private string scriptInterfaceFileName = "";
        /// <summary>
        /// Set in LoadConfiguration; it stores the script source under the configured script name
        /// and is read by LoadScript.
        /// </summary>
        private Database database;
        /// <summary>
        /// Sends message-out and message-log notifications using the global callback options;
        /// StateMachine refreshes its settings when GlobalOptionsChanged is set.
        /// </summary>
        private Weldador.HTTPCallbacks httpCallback;
        private DateTime sendStartTime = DateTime.Now;
        private DateTime lastGeneratedMessages = DateTime.Now - new TimeSpan(0, 10, 0);
        private TimeSpan callInterval = new TimeSpan(0, 1, 0);
        /// <summary>
        /// Null until LoadScript succeeds; each call into the script in StateMachine and
        /// UnloadScript first checks for null.
        /// </summary>
        private IScript compiledScript = null;  

        /// <summary>
        /// Reads only the startup parameters here; the Configuration XML itself is parsed later,
        /// when Run calls LoadConfiguration.
        /// </summary>
        public ScriptingConnector(string connectorId, System.Collections.Hashtable configuration)
            : base(connectorId, "", configuration)
        {
            // Temporary value; LoadConfiguration replaces it with the configured maximum batch
            // size.
            ConcurrentCalls = 50;

            this.connectorId = connectorId;

            // Get user input parameters
            connectorName = GetHashtableValue(configuration, "ConnectorName", "");
            moduleName = connectorName;

            // Kept as raw XML for LoadConfiguration to parse.
            Configuration = GetHashtableValue(configuration, "Configuration", "");

            string logPath = GetHashtableValue(configuration, "LogFolderPath", "");
            pluginDataPath = GetHashtableValue(configuration, "pluginDataPath", "");

            // An empty LogFolderPath leaves TraceLogFolderPath as it was.
            if (logPath != "")
            {
                TraceLogFolderPath = logPath;
            }

            httpCallback =
                new Weldador.HTTPCallbacks(GlobalOptions.httpCallBacksWebPage,
                GlobalOptions.httpCallBacksUsePostMethod,
                GlobalOptions.httpCallBacksUseMinimalClient,
                GlobalOptions.httpCallBacksTimeout);

            scriptInterfaceFileName =
                Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
            scriptInterfaceFileName = Path.Combine(scriptInterfaceFileName, "PluginInterface.dll");
 
            // Restores the counters from the Statistics XML the host passes in; a missing or
            // unparsable value leaves the freshly constructed statistics object.
            LoadStatistics(configuration);
        }

        // Main worker thread
        public void Run()
        {
            // Declared outside the loop, so if StateMachine throws, the previous pass's count
            // still decides the sleep length.
            int activity = 0;

            Start();

            try
            {
                // A configuration failure is only logged. LoadScript still runs afterwards.
                LoadConfiguration();

                UpdateStatus("Status", Resources.GetString("Status.Initializing"));

                PostEventLog(DateTime.Now, EventInformation,
                    "Scripting connector \"" + moduleName + "\" started.", "");

                if (TraceLogEnabled)
                {
                    SaveTraceLogLine(DateTime.Now, TraceLogType.General,
                        "Scripting connector \"" + moduleName + "\" started.");
                }
            }
            catch (Exception ex)
            {
                PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
            }

            // Messages and send results are accepted only once a script has compiled and OnLoad
            // has run. Otherwise the connector reports itself as not active but keeps looping so
            // it can still be stopped. A language without a compiler here (Visual Basic under
            // Mono) throws.
            bool scriptLoaded = false;
            try
            {
                scriptLoaded = LoadScript();
            }
            catch (Exception ex)
            {
                PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
            }

            if (scriptLoaded)
            {
                AcceptMessageIn = true;
                AcceptMessageOutResult = true;
                // Reports the send and receive flags and the ready text computed by
                // LoadConfiguration.
                UpdateStatus(true, SendEnabled, ReceiveEnabled, connectorStatus);
            }
            else
            {
                UpdateStatus(false, false, false, "Not active, script has compilation errors");
            }

            // Each pass handles host notifications first and then at most one batch of results and
            // one batch of incoming messages in StateMachine.
            while (!Stopping)
            {
                try
                {
                    HandleMessageListFromHost();

                    // Handle control commands
                    activity = StateMachine();

                    // The counters are replaced and the empty totals are posted at once so the
                    // host shows them; the flag is reset only after the post succeeds.
                    if (ClearStatistics)
                    {
                        statistics = new PluginData.ConnectorStatistics();
                        PostStatistics(PluginData.SetStatisticsToXml(statistics));

                        ClearStatistics = false;
                    }
                }
                catch (Exception ex)
                {
                    PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
                }

                // Something happened in StateMachine, sleep shorter
                if (activity > 0)
                {
                    // 10 ms when messages were handled so a backlog drains quickly, 250 ms when
                    // idle.
                    Thread.Sleep(10);
                }
                else
                {
                    Thread.Sleep(250);
                }
            }

            try
            {
                // Unload script
                UnloadScript();
                
                // Turned off after OnUnload, once the polling loop has ended.
                AcceptMessageIn = false;
                AcceptMessageOutResult = false;

                UpdateStatus(false, false, false, Resources.GetString("Status.Initializing"));
                // Final post so the host keeps the totals reached before stopping.
                PostStatistics(PluginData.SetStatisticsToXml(statistics));

                PostEventLog(DateTime.Now, EventInformation,
                    "Scripting connector \"" + moduleName + "\" stopped.", "");

                if (TraceLogEnabled)
                {
                    SaveTraceLogLine(DateTime.Now, TraceLogType.General,
                        "Scripting connector \"" + moduleName + "\" stopped.");
                }
            }
            catch (Exception ex)
            {
                PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
            }

            // Reached even when the shutdown steps throw, because the try above catches every
            // exception.
            SetStopped();

            UpdateStatus("Status", "Stopped");
        }

        /// <summary>
        /// Load configuration file
        /// </summary>
        private void LoadConfiguration()
        {
            try
            {
                connectorConfiguration =
                    PluginData.GetConnectorConfigurationFromXml(this.Configuration);

                // Common settings for all connectors
                SendEnabled = connectorConfiguration.sendEnabled;
                ReceiveEnabled = connectorConfiguration.receiveEnabled;

                ConcurrentCalls = connectorConfiguration.connectorInfo.maximumBatchSize;

                // With neither send nor receive enabled, connectorStatus keeps its previous text,
                // which is empty on the first load.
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

                // For example, a pluginDataPath of D:\Data and connector id 7 give
                // D:\Data\Connector.7\ScriptingConnector.sqlite.
                string databasePath = Path.Combine(pluginDataPath, "Connector." + connectorId);
                Directory.CreateDirectory(databasePath);
                databasePath = Path.Combine(databasePath, "ScriptingConnector.sqlite");

                // Database errors are logged separately so that TraceLogEnabled below is still
                // applied.
                try
                {
                    database = new Database(databasePath, true);

                    if (database.IsDatabaseCreated)
                    {
                        string defaultScript;

                        // Any language other than VisualBasic gets the C# template.
                        if (connectorConfiguration.connectorInfo.scriptLanguage == PluginData.ScriptLanguage.VisualBasic)
                        {
                            defaultScript = Resources.GetString("Script.VisualBasic");
                        }
                        else
                        {
                            defaultScript = Resources.GetString("Script.CSharp");
                        }

                        // Stored under the configured script name, which LoadScript reads back for
                        // compilation.
                        database.SetScript(connectorConfiguration.connectorInfo.scriptName, defaultScript);
                    }
                }
                catch (Exception ex)
                {
                    PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
                }

                TraceLogEnabled = connectorConfiguration.connectorInfo.logCommunicationToFile;
            }
            catch (Exception ex)
            {
                PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
            }
        }

        /// <summary>
        /// A missing Statistics entry gives an empty string; any parse failure is swallowed and the
        /// current statistics object stays.
        /// </summary>
        private void LoadStatistics(Hashtable message)
        {
            // Statistics
            try
            {
                statistics =
                    PluginData.GetStatisticsFromXml(GetHashtableValue(message, "Statistics", ""));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Main state machine
        /// </summary>
        private int StateMachine()
        {
            // Sum of results and incoming messages handled this pass; Run uses it to choose the
            // sleep length.
            int activity = 0;
            MessageOutResultInfo message;
            MessageInInfo packet;
            bool wasActivity = false;

            // Only settings are reloaded; LoadScript is called just once from Run, so a changed
            // script name or language is not compiled here.
            if (ConfigurationChanged)
            {
                LoadConfiguration();
                UpdateStatus(true, SendEnabled, ReceiveEnabled, connectorStatus);
            }

            if (GlobalOptionsChanged)
            {
                httpCallback.ChangeSettings(GlobalOptions.httpCallBacksWebPage,
                    GlobalOptions.httpCallBacksUsePostMethod,
                    GlobalOptions.httpCallBacksUseMinimalClient,
                    GlobalOptions.httpCallBacksTimeout);
            }

            int count = 0;

            // Received a notification that message result is waiting
            message = GetMessageOutResult();
            // At most 11 results per pass: one fetched before the loop and ten more, since count
            // is tested before it increments (0 to 9 fetch again, 10 stops).
            while (message != null)
            {
                activity++;
                wasActivity = true;

                // Log message result to http callback
                if (connectorConfiguration.connectorInfo.enableHttpCallBacks &&
                    GlobalOptions.httpCallbacksEnabled &&
                    GlobalOptions.httpCallBacksPostMessageLog)
                {
                    try
                    {
                        if (message.update)
                        {
                            httpCallback.SendMessageLogUpdateCallback(moduleName, message,
                                true, true);
                        }
                        else
                        {
                            httpCallback.SendMessageLogCallback(moduleName,
                                message.userId,
                                message,
                                true, true);
                        }

                        // If logging is enabled write callback to communication log
                        if (TraceLogEnabled && message.httpCallbackInfo != "")
                        {
                            SaveTraceLogLine(DateTime.Now, Weldador.ThreadBase.TraceLogType.General,
                                "HTTP Server", message.httpCallbackInfo + " result:" + message.httpCallbackResult);
                        }
                    }
                    catch (Exception ex)
                    {
                        PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());

                        if (TraceLogEnabled)
                        {
                            SaveTraceLogLine(DateTime.Now, Weldador.ThreadBase.TraceLogType.General,
                                "HTTP Server", ex.Message);
                        }
                    }
                }

                // Send packet to script
                if (compiledScript != null)
                {
                    Hashtable messagePacket = new Hashtable();

                    // An update packet carries only the id and status fields added below, not the
                    // message content.
                    if (message.update)
                    {
                        // Update old record with new status
                        messagePacket.Add("PacketName", "MessageOutResultUpdate");                        
                    }
                    else
                    {
                        messagePacket.Add("PacketName", "MessageOutResult");
                        messagePacket.Add("To", message.to);
                        messagePacket.Add("From", message.from);
                        messagePacket.Add("Message", message.message);
                        messagePacket.Add("MessageType", message.messageType);
                        messagePacket.Add("MessageParts", message.messageParts);
                        messagePacket.Add("ResultTrace", message.resultTrace);
                        messagePacket.Add("Gateway", message.gatewayName);
                        messagePacket.Add("PDU", message.pdu);
                        messagePacket.Add("SendTime", message.sendTime);
                        messagePacket.Add("UserId", message.userId);
                        messagePacket.Add("UserInfo", message.userInfo);
                    }

                    // Common to both packet kinds; MessageId ties an update to the record it
                    // changes.
                    messagePacket.Add("MessageId", message.messageId);
                    messagePacket.Add("StatusCode", message.statusCode);
                    messagePacket.Add("StatusText", message.statusText);
                    messagePacket.Add("ErrorCode", message.errorCode);
                    messagePacket.Add("ErrorText", message.errorText);
                    messagePacket.Add("ReceiveTime", message.receiveTime);

                    // Exceptions thrown by the script are logged per packet, so the rest of the
                    // batch still runs.
                    try
                    {
                        compiledScript.OnMessagePacket(messagePacket);
                    }
                    catch (Exception ex)
                    {
                        PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
                    }
                }

                // Only non-update results are counted as sent or failed; updates change no
                // counter.
                if (!message.update)
                {
                    // Status codes 200 to 299 count as sent, so 201 is sent while 302 or 500 count
                    // as failed.
                    if (Convert.ToInt64(message.statusCode) >= 200 &&
                        Convert.ToInt64(message.statusCode) <= 299)
                    {
                        statistics.sentMessages++;
                        // Statistics are posted after every message rather than once per batch.
                        PostStatistics(PluginData.SetStatisticsToXml(statistics));
                    }
                    else
                    {
                        statistics.failedMessages++;
                        PostStatistics(PluginData.SetStatisticsToXml(statistics));
                    }
                }

                if (count++ < 10)
                {
                    message = GetMessageOutResult();
                }
                else
                {
                    message = null;
                }
            }

            // Acknowledges the results to the host only when at least one was taken.
            if (wasActivity)
            {
                PostMessageOutResultHandled();
            }

            // Reset so the incoming queue gets its own activity flag and its own limit of 11.
            wasActivity = false;
            count = 0;

            // Received a notification that packet is waiting
            packet = GetMessageIn();
            while (packet != null)
            {
                activity++;
                wasActivity = true;

                // Send packet to script
                if (compiledScript != null)
                {
                    Hashtable messagePacket = new Hashtable();

                    messagePacket.Add("PacketName", "MessageIn");
                    messagePacket.Add("From", packet.from);
                    messagePacket.Add("To", packet.to);
                    messagePacket.Add("Message", packet.message);
                    messagePacket.Add("MessageType", packet.messageType);
                    messagePacket.Add("MessageId", packet.messageId);
                    // Numbers are passed to the script as strings, and times as DateTime tick
                    // counts (units of 100 ns).
                    messagePacket.Add("MessagePart", packet.messagePart.ToString());
                    messagePacket.Add("ReceivedMessageParts", packet.receivedMessageParts.ToString());
                    messagePacket.Add("TotalMessageParts", packet.totalMessageParts.ToString());
                    messagePacket.Add("SMSC", packet.smsc);
                    messagePacket.Add("PDU", packet.pdu);
                    messagePacket.Add("Gateway", packet.gatewayName);
                    messagePacket.Add("SendTime", packet.sendTime.Ticks.ToString());
                    messagePacket.Add("ReceiveTime", packet.receiveTime.Ticks.ToString());

                    try
                    {
                        compiledScript.OnMessagePacket(messagePacket);
                    }
                    catch (Exception ex)
                    {
                        PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
                    }
                }

                // Counted whether or not a script is loaded.
                statistics.receivedMessages++;
                PostStatistics(PluginData.SetStatisticsToXml(statistics));

                if (count++ < 10)
                {
                    packet = GetMessageIn();
                }
                else
                {
                    packet = null;
                }
            }

            if (wasActivity)
            {
                PostMessageInHandled();
            }

            return activity;
        }


        // Load script
        private bool LoadScript()
        {
            bool success = false;
            System.CodeDom.Compiler.CompilerResults results;
            string errors = "";

            // Reads the source saved under the configured script name; the database must already
            // be open from LoadConfiguration.
            results = CompileScript(database.GetScript(
                connectorConfiguration.connectorInfo.scriptName, ""),
                scriptInterfaceFileName,
                connectorConfiguration.connectorInfo.scriptLanguage);

            // CompilerResults.Errors also holds warnings, so a script that compiles with only
            // warnings takes the error branch too.
            if (results.Errors.Count == 0)
            {
                try
                {
                    object IScriptplugin = null;
                    // Null when no type implements the interface; compiledScript is then null and
                    // success stays false.
                    IScriptplugin = FindInterface(results.CompiledAssembly, "WeldadorMessageServer.IScript");
                    compiledScript = (WeldadorMessageServer.IScript)IScriptplugin;

                    if (compiledScript != null)
                    {
                        compiledScript.OnLoad((IScriptHost)this);
                        success = true;
                    }
                }
                catch (ReflectionTypeLoadException exception)
                {
                    foreach (Exception exceptionSub in exception.LoaderExceptions)
                    {
                        if (errors.Length != 0)
                        {
                            errors = errors + "\r\n    ";
                        }

                        errors = errors + exceptionSub.Message;
                    }

                    PostEventLog(DateTime.Now, EventError,
                        Resources.GetString("Connector.Error.ScriptLoad"),
                        Resources.GetString("Connector.Error.ScriptLoad") + "\r\n    " + errors);
                }
            }
            else
            {
                foreach (CompilerError errorItem in results.Errors)
                {
                    if (errors.Length != 0)
                    {
                        errors = errors + "\r\n    ";
                    }

                    errors = errors + "Line " + errorItem.Line + ": " + errorItem.ErrorText;
                }

                PostEventLog(DateTime.Now, EventError,
                    Resources.GetString("Connector.Error.ScriptHasErrors"),
                    Resources.GetString("Connector.Error.ScriptHasErrors") + "\r\n    " + errors);
            }

            return success;
        }

        // Unload script
        private void UnloadScript()
        {
            if (compiledScript != null)
            {
                try
                {
                    compiledScript.OnUnload();
                }
                catch (Exception ex)
                {
                    PostEventLog(DateTime.Now, EventError, ex.Message, ex.ToString());
                }
            }
        }


        /// <summary>
        /// Interface implementation
        /// </summary>
        public void PostMessagePacket(Hashtable packet)
        {
            MessageOutInfo messageOut;
            bool numberWhiteListed;
            // PacketName selects the action: MessageOut, EventLog or TraceLog; any other name is
            // ignored without a log entry.
            string packetName = GetHashtableValue(packet, "PacketName", "");

            if (packetName == "MessageOut")
            {
                // When SendEnabled is false the message is dropped and only an error event is
                // logged.
                if (SendEnabled)
                {
                    messageOut = new MessageOutInfo();

                    messageOut.to = GetHashtableValue(packet, "To", "");
                    messageOut.from = GetHashtableValue(packet, "From", "");
                    messageOut.message = GetHashtableValue(packet, "Message", "");
                    messageOut.messageType = GetHashtableValue(packet, "MessageType", "");
                    messageOut.gateway = GetHashtableValue(packet, "Gateway", "");

                    messageOut.userId = GetHashtableValue(packet, "UserId", "");
                    messageOut.userInfo = GetHashtableValue(packet, "UserInfo", "");

                    // A configured default priority of 0 lets the script pick the priority; any
                    // other value overrides it. A failed Priority read leaves the priority the new
                    // object had.
                    if (connectorConfiguration.connectorInfo.defaultPriority == 0)
                    {
                        try
                        {
                            messageOut.priority = GetHashtableValue(packet, "Priority", (long)0);
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        messageOut.priority = connectorConfiguration.connectorInfo.defaultPriority;
                    }

                    messageOut.validityPeriod = GetHashtableValue(packet, "ValidityPeriod", (long)0);

                    // Starts as accepted when the message-out callback is off; otherwise the
                    // callback's return value decides.
                    numberWhiteListed = !(connectorConfiguration.connectorInfo.enableHttpCallBacks &&
                        GlobalOptions.httpCallbacksEnabled &&
                        GlobalOptions.httpCallBacksPostMessageOut);

                    if (!numberWhiteListed)
                    {
                        // httpCallBacksMessageOutResponse is passed to the callback and also
                        // selects which failure text is logged below.
                        numberWhiteListed = httpCallback.SendMessageOutCallback(moduleName, messageOut,
                            "", GlobalOptions.httpCallBacksMessageOutResponse, true);

                        // If logging is enabled write callback to communication log
                        if (TraceLogEnabled && messageOut.httpCallbackInfo != "")
                        {
                            SaveTraceLogLine(DateTime.Now, TraceLogType.NewLine, "");
                            SaveTraceLogLine(DateTime.Now, TraceLogType.General, messageOut.httpCallbackInfo);
                            SaveTraceLogLine(DateTime.Now, TraceLogType.General, "    query:     " + messageOut.httpCallbackQuery);
                            SaveTraceLogLine(DateTime.Now, TraceLogType.General, "    result:    " + messageOut.httpCallbackResult);
                            SaveTraceLogLine(DateTime.Now, TraceLogType.General, "    action:    " +
                                (numberWhiteListed ? "message accepted" : "message blocked"));
                        }

                        if (messageOut.httpCallbackException != null)
                        {
                            string actionDescription;

                            if (GlobalOptions.httpCallBacksMessageOutResponse)
                            {
                                actionDescription = "HTTP callback 'message_out' failed, message accepted.";
                            }
                            else
                            {
                                actionDescription = "HTTP callback 'message_out' failed, message blocked.";
                            }

                            PostEventLog(DateTime.Now, EventError, actionDescription,
                                messageOut.httpCallbackException.ToString());

                            if (TraceLogEnabled)
                            {
                                SaveTraceLogLine(DateTime.Now, TraceLogType.General, "    exception: " + actionDescription + " " +
                                    messageOut.httpCallbackException.Message);
                            }
                        }
                    } // Check if no http callback

                    // Black/White list checking will not return and error, message is sent or not

                    // White list checking
                    if (numberWhiteListed && connectorConfiguration.connectorInfo.numberWhitelist.Length > 0)
                    {
                        numberWhiteListed = Weldador.BlackWhiteList.CheckWhiteList(
                            messageOut.to, connectorConfiguration.connectorInfo.numberWhitelist);

                        if (!numberWhiteListed)
                        {
                            PostEventLog(DateTime.Now, EventWarning,
                                String.Format(Resources.GetString("InvalidDestinationNumber"), messageOut.to), "");

                            // Written whether or not TraceLogEnabled is set, unlike the other
                            // trace lines in this method.
                            SaveTraceLogLine(DateTime.Now, TraceLogType.General,
                                String.Format(Resources.GetString("InvalidDestinationNumber"), messageOut.to));
                        }
                    }

                    // Send message if accepted
                    if (numberWhiteListed)
                    {
                        PostMessageOut(messageOut);
                    }
                }
                else
                {
                    PostEventLog(DateTime.Now, EventError, Resources.GetString("Error.ReceiveDisabled"), "");
                }
            }
            else if (packetName == "EventLog")
            {
                string eventMessage;
                string eventDescription;
                string eventType = EventInformation;

                eventMessage = GetHashtableValue(packet, "EventMessage", "");
                eventDescription = GetHashtableValue(packet, "EventDescription", "");

                // EventType "1" means warning and "2" means error; any other value, or none, stays
                // information.
                if (GetHashtableValue(packet, "EventType", "") == "1")
                {
                    eventType = EventWarning;
                }

                if (GetHashtableValue(packet, "EventType", "") == "2")
                {
                    eventType = EventError;
                }

                PostEventLog(DateTime.Now, eventType, eventMessage, eventDescription);
            }
            else if (packetName == "TraceLog")
            {
                string traceLogMessage;
                string tracelogTypeValue;
                TraceLogType traceLogType = TraceLogType.General;

                traceLogMessage = GetHashtableValue(packet, "TraceLogMessage", "");
                tracelogTypeValue = GetHashtableValue(packet, "TraceLogType", "");

                // TraceLogType "1" means Send and "2" means Receive; anything else stays General.
                if (tracelogTypeValue == "1")
                {
                    traceLogType = TraceLogType.Send;
                }

                if (tracelogTypeValue == "2")
                {
                    traceLogType = TraceLogType.Receive;
                }

                SaveTraceLogLine(DateTime.Now, traceLogType, traceLogMessage);
            }
        }


        /// <summary>
        /// Helpers for compiling script
        /// </summary>
        public System.CodeDom.Compiler.CompilerResults CompileScript(string Source, string Reference, PluginData.ScriptLanguage scriptLanguage)
        {
            System.CodeDom.Compiler.CodeDomProvider provider = null;

            switch (scriptLanguage)
            {
                case (PluginData.ScriptLanguage.VisualBasic):
                    provider = new Microsoft.VisualBasic.VBCodeProvider();
                    break;

                case (PluginData.ScriptLanguage.CSharp):
                    provider = new Microsoft.CSharp.CSharpCodeProvider();
                    break;
            }

            return CompileScript(Source, Reference, provider);
        }

        /// <summary>
        /// Compiles Source in memory as a library without debug information, referencing Reference
        /// when it is non-empty plus every configured reference. A configured name is used as a
        /// path in the entry assembly's folder if that file exists; otherwise it is passed
        /// unchanged for the compiler to resolve, for example System.Xml.dll.
        /// </summary>
        public System.CodeDom.Compiler.CompilerResults CompileScript(string Source, string Reference, System.CodeDom.Compiler.CodeDomProvider provider)
        {
            System.CodeDom.Compiler.CompilerResults results;
            System.CodeDom.Compiler.CompilerParameters compilerParameters;
            String currentPath;

            currentPath = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);

            compilerParameters = new System.CodeDom.Compiler.CompilerParameters();
            compilerParameters.GenerateExecutable = false;
            // The compiled assembly is loaded directly from CompilerResults.CompiledAssembly, with
            // no output file to manage.
            compilerParameters.GenerateInMemory = true;
            compilerParameters.IncludeDebugInformation = false;

            if ((Reference != null) && (Reference.Length > 0))
            {
                compilerParameters.ReferencedAssemblies.Add(Reference);
            }

            foreach (String referenceLibrary in connectorConfiguration.connectorInfo.referenceList)
            {
                if (System.IO.File.Exists(Path.Combine(currentPath, referenceLibrary)))
                {
                    compilerParameters.ReferencedAssemblies.Add(Path.Combine(currentPath, referenceLibrary));
                }
                else
                {
                    compilerParameters.ReferencedAssemblies.Add(referenceLibrary);
                }
            }

            results = provider.CompileAssemblyFromSource(compilerParameters, Source);

            return results;
        }

        /// <summary>
        /// Creates and returns an instance of the first type, in GetTypes order, that implements
        /// the named interface (the name match ignores case), using its public parameterless
        /// constructor. Returns null when no type matches. GetTypes can throw
        /// ReflectionTypeLoadException, which LoadScript handles.
        /// </summary>
        public static object FindInterface(System.Reflection.Assembly DLL, string InterfaceName)
        {
            foreach (System.Type loopType in DLL.GetTypes())
            {
                if (loopType.GetInterface(InterfaceName, true) != null)
                {
                    System.Object interfaceObject = DLL.CreateInstance(loopType.FullName);
                    return interfaceObject;
                }
            }
            return null;
        }
    }
}
