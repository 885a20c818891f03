/*
 * Runs one gateway test command on a worker thread and reports the outcome to the host as a result
 * hashtable. Run calls StateMachine every 250 ms until stopping; StateMachine reads the command
 * hashtable given to the constructor. For an HTTP test it sends one message through HTTPClient.
 * For a script test it loads a C# script through ScriptingClient and hands it one outgoing
 * message. The script answers through PostMessagePacket, which gathers log lines into logString
 * and, on the matching result, calls TerminateScript. Each path posts a result packet to the host
 * and then calls Stop, which lets the Run loop end.
 */
using Weldador;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Threading;

namespace HTTPGateway
{
    /// <summary>
    /// All state here belongs to a single test run: the command, the script progress, the record id
    /// and the collected log.
    /// </summary>
    public class HTTPGatewayTest : Weldador.ThreadBase
    {
        /// <summary>
        /// Created only on the first ScriptTest tick; it stays null for HTTP tests and if an
        /// exception is thrown before the constructor runs.
        /// </summary>
        ScriptingClient scriptingClient;
        /// <summary>
        /// Idle until the first ScriptTest tick sets Loaded; after that, ticks only check the
        /// timeout instead of loading the script again.
        /// </summary>
        ScriptTestState scriptTestState = ScriptTestState.Idle;
        Hashtable testCommand = new Hashtable();
        /// <summary>
        /// Set after the load attempt; together with scriptTimeout it bounds how long the test
        /// waits for a MessageOutResult from the script.
        /// </summary>
        DateTime scriptInitializationTime = DateTime.Now;
        TimeSpan scriptTimeout = new TimeSpan(0, 0, 60);
        /// <summary>
        /// Sent as RecordId in the MessageOut packet; PostMessagePacket ignores results that carry
        /// any other id.
        /// </summary>
        string recordId = Guid.NewGuid().ToString();
        /// <summary>
        /// Collects event and trace lines from the script, plus local errors; TerminateScript sends
        /// it as CommandResultLog.
        /// </summary>
        string logString = "";

        public HTTPGatewayTest(Hashtable testCommand) : base("", "") 
        {
            // Replaces the empty Hashtable from the field initializer; StateMachine reads this
            // command again on every tick.
            this.testCommand = testCommand;
        }

        // Main thread function
        public void Run()
        {
            // Start thread activities
            Start();
            // Each pass is one tick of the state machine; the loop only ends once Stop has been
            // called by one of the result paths.
            while (Stopping == false)
            { 
                try
                {
                    // An exception escaping a tick is logged and the loop carries on, so the same
                    // tick runs again 250 ms later.
                    StateMachine();
                }
                catch (Exception exception)
                {
                    PostEventLog(DateTime.Now, EventError, exception.Message, exception.ToString());
                }

                if (Stopping == false)
                {
                    // The pause is skipped when stopping, so shutdown is not delayed by a final
                    // sleep.
                    Thread.Sleep(250);
                }
            }
            // Stop thread activities
            SetStopped();
        }

        private void StateMachine()
        {
            // A fresh result hashtable each tick, so keys added by Add cannot collide with an
            // earlier tick's keys.
            Hashtable eventHash = new Hashtable();
            // Stays false when Command is not GatewayTestCommand or the sub-command is neither
            // HTTPServerTest nor ScriptTest, which leads to the Unknown command reply.
            bool commandHandled = false;

            // Handle test commands
            if (GetHashtableValue(testCommand, "Command", "") == "GatewayTestCommand")
            {
                if (GetHashtableValue(testCommand, "GatewayTestCommand", "") == "HTTPServerTest")
                {
                    commandHandled = true;

                    // Get the test command parameters
                    string httpWebPage = GetHashtableValue(testCommand, "HTTPWebPage", "");
                    // Flags count as true only for the exact string "1"; a missing key or any
                    // other value gives false.
                    bool httpAuthentication = GetHashtableValue(testCommand, "HTTPAuthentication", "0") == "1";
                    string httpUsername = GetHashtableValue(testCommand, "HTTPUsername", "");
                    string httpPassword = GetHashtableValue(testCommand, "HTTPPassword", "");
                    bool httpUsePostMethod = GetHashtableValue(testCommand, "HTTPUsePostMethod", "0") == "1";
                    string httpQueryString = GetHashtableValue(testCommand, "HTTPQueryString", "");
                    bool httpAcceptResponse = GetHashtableValue(testCommand, "HTTPAcceptResponse", "0") == "1";
                    string httpAcceptedResponse = GetHashtableValue(testCommand, "HTTPAcceptedResponse", "");
                    PluginData.MessageEncoding messageEncoding = PluginData.MessageEncoding.Unicode;
                    int maxMessageLength = 160;
                    int timeout = 30000;
                    // Numeric settings use a long default and are cast to int; any exception from
                    // the lookup or cast keeps the defaults of Unicode, 160 characters and 30000
                    // ms.
                    try { messageEncoding = GetMessageEncoding((int)GetHashtableValue(testCommand, "HTTPMessageEncoding", 0L)); }
                    catch { }
                    try { maxMessageLength = (int)GetHashtableValue(testCommand, "HTTPMaxMessageLength", 160L); }
                    catch { }
                    // HTTPTimeout is given in seconds: 45 becomes 45000 ms, and a missing key
                    // gives 30 * 1000 = 30000.
                    try { timeout = (int)GetHashtableValue(testCommand, "HTTPTimeout", 30L) * 1000; }
                    catch { }
                    string messageTo = GetHashtableValue(testCommand, "MessageTo", "");
                    string message = GetHashtableValue(testCommand, "MessageText", "");

                    bool messageSent = false;
                    string httpLog = "";
                    string errorMessage = "";
                    try
                    {
                        // The client is built inside the try so that errors from the constructor
                        // or SendMessage become a failed result instead of escaping the tick.
                        HTTPClient httpClient = new HTTPClient(httpWebPage, httpQueryString, httpUsePostMethod, httpAcceptResponse, httpAcceptedResponse,
                                                        messageEncoding, maxMessageLength, httpAuthentication, httpUsername, httpPassword, timeout);
                        messageSent = httpClient.SendMessage(messageTo, "", message, "", "", "", "");
                        httpLog = httpClient.HTTPLog;
                        errorMessage = httpClient.ErrorMessage;
                    }
                    catch (Exception exc)
                    {
                        // With no client log available, the exception text serves as both the
                        // result text and the log.
                        errorMessage = exc.Message;
                        httpLog = exc.Message;
                    }

                    eventHash.Add("Command", GetHashtableValue(testCommand, "Command", ""));
                    eventHash.Add("CommandSource", GetHashtableValue(testCommand, "CommandSource", ""));
                    // Destination is filled from CommandSource, so the reply is addressed to
                    // whoever sent the command.
                    eventHash.Add("Destination", GetHashtableValue(testCommand, "CommandSource", ""));
                    eventHash.Add("GatewayTestCommand", GetHashtableValue(testCommand, "GatewayTestCommand", ""));
                    eventHash.Add("PluginName", GetHashtableValue(testCommand, "PluginName", ""));
                    eventHash.Add("PluginType", GetHashtableValue(testCommand, "PluginType", ""));
                    if (messageSent == true)
                    {
                        eventHash.Add("CommandResult", "0");
                        eventHash.Add("CommandResultText", "Message accepted by the HTTP server.");
                        eventHash.Add("CommandResultLog", httpLog);
                    }
                    else
                    {
                        eventHash.Add("CommandResult", "1");
                        // An empty error message from the client is replaced by a generic text, so
                        // the result text is never blank.
                        eventHash.Add("CommandResultText", (errorMessage == "" ? "Message send error" : errorMessage));
                        eventHash.Add("CommandResultLog", httpLog);
                    }
                     
                    PostMessageToHost(eventHash);

                    // Without Stop the loop would run this branch again on the next tick and send
                    // the message a second time.
                    Stop();
                }
                else if (GetHashtableValue(testCommand, "GatewayTestCommand", "") == "ScriptTest")
                {
                    commandHandled = true;

                    try
                    {
                        // Load the script and send a message to the destination phone number
                        if (scriptTestState == ScriptTestState.Idle)
                        {
                            try
                            {
                                // The state is set before loading, so a failure part way through
                                // still leaves later ticks in timeout-check mode rather than
                                // loading again.
                                scriptTestState = ScriptTestState.Loaded;

                                // Load the script with the supplied settings
                                string pluginInterfaceFileName = GetHashtableValue(testCommand, "PluginInterfaceFileName", "");
                                string scriptSource = GetHashtableValue(testCommand, "ScriptSource", "");

                                // Get the variable list
                                Dictionary<string, string> scriptVariableList = new Dictionary<string, string>();
                                // Expects ScriptVariable elements, each with Name and Value
                                // children, inside the ScriptVariableList string.
                                XmlTextReader textReader = new XmlTextReader(new StringReader(GetHashtableValue(testCommand, "ScriptVariableList", "")));
                                // With no resolver set, external resources referenced by the XML,
                                // such as DTDs, are not fetched.
                                textReader.XmlResolver = null;
                                while (textReader.Read())
                                {
                                    if (textReader.Name == "ScriptVariable")
                                    {
                                        // The element's own depth marks where its matching end tag
                                        // lies; the inner loop below stops there.
                                        int nodeDepth = textReader.Depth;
                                        // A self-closing ScriptVariable gets no extra Read, so the
                                        // inner loop is skipped and an entry with an empty key and
                                        // value is added.
                                        if (!textReader.IsEmptyElement)
                                        {
                                            textReader.Read();
                                        }
                                        // Found a script variable
                                        string key = "";
                                        string value = "";
                                        // ReadString leaves the reader on the child's end tag and
                                        // Read moves on; for
                                        // <ScriptVariable><Name>a</Name><Value>1</Value></ScriptVariable>
                                        // this yields key a, value 1 and stops on the closing
                                        // ScriptVariable.
                                        while (textReader.Depth != nodeDepth)
                                        {
                                            if (textReader.Name == "Name")
                                            {
                                                key = textReader.ReadString();
                                            }
                                            if (textReader.Name == "Value")
                                            {
                                                value = textReader.ReadString();
                                            }
                                            textReader.Read();
                                        }
                                        // Dictionary.Add throws on a repeated Name, which is
                                        // caught below and ends the test as failed.
                                        scriptVariableList.Add(key, value);
                                    }
                                }
                                string messageTo = GetHashtableValue(testCommand, "MessageTo", "");
                                string message = GetHashtableValue(testCommand, "MessageText", "");

                                scriptingClient = new ScriptingClient();
                                // The handler is attached before LoadScript and
                                // HandleScriptMessageOut, so packets the script posts while those
                                // run reach PostMessagePacket.
                                scriptingClient.PostMessagePacketEvent += new PostMessagePacketEventHandler(PostMessagePacket);

                                Dictionary<string, string> scriptSettings = new Dictionary<string, string>();
                                scriptSettings.Add("PacketName", "Settings");
                                scriptSettings.Add("InstallationFolder", GetHashtableValue(testCommand, "InstallationFolder", ""));
                                scriptSettings.Add("DataFolder", GetHashtableValue(testCommand, "DataFolder", ""));
                                // TestMode is passed to the script as "1" for every script test
                                // run by this class.
                                scriptSettings.Add("TestMode", "1");

                                scriptingClient.LoadScript(scriptSource, pluginInterfaceFileName, PluginData.ScriptLanguage.CSharp, scriptVariableList, scriptSettings);

                                Hashtable messageOutPacket = new Hashtable();
                                messageOutPacket.Add("PacketName", "MessageOut");
                                messageOutPacket.Add("RecordId", recordId);
                                messageOutPacket.Add("To", messageTo);
                                messageOutPacket.Add("From", "");
                                messageOutPacket.Add("Message", message);
                                messageOutPacket.Add("MessageType", "");

                                // The script receives the message carrying recordId; its
                                // MessageOutResult must echo that id to end the test.
                                scriptingClient.HandleScriptMessageOut(messageOutPacket);
                            }
                            catch (Exception exc)
                            {
                                // The load error goes into the log first, so it is included in the
                                // CommandResultLog that TerminateScript posts.
                                logString += ("Event Error: " + exc.Message + "\r\n");
                                TerminateScript(false, exc.Message);
                            }

                            // Runs even after a failed load, starting the 60 s window measured by
                            // IsTimeout on later ticks.
                            scriptInitializationTime = DateTime.Now;
                        }
                        else if (IsTimeout(ref scriptInitializationTime, scriptTimeout))
                        {
                            // No reply in time, return fail
                            TerminateScript(false, "Script timeout, message could not be sent.");
                        }
                    }
                    catch
                    {
                    }
                }
            }

            // Also reached on every tick where the Command key is missing; the reply is posted
            // once and the thread stops.
            if (!commandHandled)
            {
                // Unknown command
                eventHash.Add("Command", GetHashtableValue(testCommand, "Command", ""));
                eventHash.Add("CommandSource", GetHashtableValue(testCommand, "CommandSource", ""));
                eventHash.Add("Destination", GetHashtableValue(testCommand, "CommandSource", ""));
                eventHash.Add("GatewayTestCommand", GetHashtableValue(testCommand, "GatewayTestCommand", ""));
                eventHash.Add("PluginName", GetHashtableValue(testCommand, "PluginName", ""));
                eventHash.Add("PluginType", GetHashtableValue(testCommand, "PluginType", ""));
                eventHash.Add("CommandResult", "1");
                eventHash.Add("CommandResultText", "Unknown command");    // This text will directly be displayed to the user
                eventHash.Add("CommandResultLog", "");
                PostMessageToHost(eventHash);

                Stop();
            }
        }

        // For testing, convert messageenconding from integer value to MessageEncoding type
        private PluginData.MessageEncoding GetMessageEncoding(int encodingNumber)
        {
            // Maps the integer from the command onto the named encodings listed here.
            switch(encodingNumber)
            {
                case (int)PluginData.MessageEncoding.GsmDefaultAlphabet:
                    return PluginData.MessageEncoding.GsmDefaultAlphabet;
                case (int)PluginData.MessageEncoding.Ascii:
                    return PluginData.MessageEncoding.Ascii;
                case (int)PluginData.MessageEncoding.UnicodeHex2:
                    return PluginData.MessageEncoding.UnicodeHex2;
                case (int)PluginData.MessageEncoding.UnicodeHex4:
                    return PluginData.MessageEncoding.UnicodeHex4;
                case (int)PluginData.MessageEncoding.AsciiHex2:
                    return PluginData.MessageEncoding.AsciiHex2;
                // Any number that matches none of the five listed members falls back to Unicode,
                // the same value used when reading the setting throws.
                default:
                    return PluginData.MessageEncoding.Unicode;
            }
        }

        /*
         * Test function. These functions are only called when a scripting client is used for testing purposes.
         */

        // Called when a message is from the validation script
        public void PostMessagePacket(Hashtable packet)
        {
            string packetName;
            // Only MessageOutResult, EventLog and TraceLog packets are acted on; any other name is
            // ignored.
            packetName = GetHashtableValue(packet, "PacketName", "");
            if (packetName == "MessageOutResult")
            {
                // First test if this is the message, id match with the one sent
                if (GetHashtableValue(packet, "RecordId", "") == recordId)
                {
                    string statusText = "";
                    string errorText = "";
                    // Both texts default to empty, so a missing key just makes that text blank.
                    statusText = GetHashtableValue(packet, "StatusText", "");
                    errorText = GetHashtableValue(packet, "ErrorText", "");
                    // ErrorText takes priority as the text shown to the user; StatusText is used
                    // only when ErrorText is empty.
                    if (errorText != "")
                    {
                        // Success means StatusCode is exactly "200"; any other code, or a missing
                        // one, reports a failed send.
                        TerminateScript(GetHashtableValue(packet, "StatusCode", "") == "200", errorText);
                        return;
                    }
                    else
                    {
                        TerminateScript(GetHashtableValue(packet, "StatusCode", "") == "200", statusText);
                        return;
                    }
                }
            }
            else
            {
                if (packetName == "EventLog")
                {
                    string eventMessage = "";
                    string eventDescription = "";
                    eventMessage = GetHashtableValue(packet, "EventMessage", "");
                    eventDescription = GetHashtableValue(packet, "EventDescription", "");
                    // EventType "0", "1" and "2" pick the prefix; any other type adds no prefix,
                    // but the message is still logged.
                    if (GetHashtableValue(packet, "EventType", "") == "0")
                    {
                        logString += ("- Event Information: ");
                    }
                    if (GetHashtableValue(packet, "EventType", "") == "1")
                    {
                        logString += ("- Event Warning: ");
                    }
                    if (GetHashtableValue(packet, "EventType", "") == "2")
                    {
                        logString += ("- Event Error: ");
                    }
                    // EventDescription is read but only EventMessage is written to the log.
                    logString += (eventMessage + "\r\n");
                    return;

                }
                else if (packetName == "TraceLog")
                {
                    string traceLogMessage = "";
                    string traceLogType = "";
                    traceLogMessage = GetHashtableValue(packet, "TraceLogMessage", "");
                    traceLogType = GetHashtableValue(packet, "TraceLogType", "");
                    // TraceLogType "0", "1" and "2" prefix the line with "- ", "> " or "< "; other
                    // types add the line without a prefix.
                    if (traceLogType == "0")
                    {
                        logString += ("- ");
                    }
                    if (traceLogType == "1")
                    {
                        logString += ("> ");
                    }
                    if (traceLogType == "2")
                    {
                        logString += ("< ");
                    }
                    logString += (traceLogMessage + "\r\n");
                }
            }
        }

        // End test and post the event back to the test gateway client caller
        public void TerminateScript(bool messageSent, string resultString)
        {
            // Builds a result with the same identifying keys as the other result paths, adding
            // this run's log.
            Hashtable eventHash = new Hashtable();

            // Unload the script
            try
            {
                // Any exception here, including the null-reference error when the client was never
                // created, is logged and does not stop the result from being posted.
                scriptingClient.UnloadScript();
            }
            catch (Exception exc)
            {
                logString += ("Event Error: " + exc.Message + "\r\n");
            }

            // Post the event back to the test gateway client caller
            eventHash.Add("Command", GetHashtableValue(testCommand, "Command", ""));
            eventHash.Add("CommandSource", GetHashtableValue(testCommand, "CommandSource", ""));
            eventHash.Add("Destination", GetHashtableValue(testCommand, "CommandSource", ""));
            eventHash.Add("GatewayTestCommand", GetHashtableValue(testCommand, "GatewayTestCommand", ""));
            eventHash.Add("PluginName", GetHashtableValue(testCommand, "PluginName", ""));
            eventHash.Add("PluginType", GetHashtableValue(testCommand, "PluginType", ""));
            // CommandResult "0" means success and "1" failure, matching the HTTP and
            // unknown-command replies.
            if (messageSent == true)
            {
                eventHash.Add("CommandResult", "0");
            }
            else
            {
                eventHash.Add("CommandResult", "1");
            }
            eventHash.Add("CommandResultText", resultString);    // This text will directly be displayed to the user
            // The log holds every line gathered up to this point, including an unload error added
            // just above.
            eventHash.Add("CommandResultLog", logString);
            PostMessageToHost(eventHash);

            // Ends the Run loop so that no further timeout checks or script reloads happen.
            Stop(); // Stop this test thread
        }

        /// <summary>
        /// Records whether the script has been loaded yet in this run.
        /// </summary>
        private enum ScriptTestState
        {
            Idle,
            Loaded,
            Finished
        }

    }
}
