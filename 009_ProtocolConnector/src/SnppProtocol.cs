/*
 * Runs a line-based SNPP pager gateway on top of a communication module. Each StateMachine call
 * first syncs the local connection list with the module's live connections, then reads bytes for
 * every connection and moves it through its own states: greeting, waiting for a command, and
 * collecting DATA text. LOGI, PAGE, MESS, DATA, SEND, RESE and QUIT are taken from each
 * connection's read buffer and answered with numbered reply lines. On SEND, each stored pager
 * entry becomes a message-out record that may be checked by an HTTP callback and a number
 * whitelist before it is queued, and the host drains that queue through GetMessageOutList. The
 * Connection property must be set before StateMachine or any status or log method is called,
 * because all of them go through it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Net;
using Weldador;

namespace ProtocolConnector
{
    /// <summary>
    /// One instance serves every client of a connector. Per-client state lives in the
    /// ConnectionInfo items in connectionList, while the outgoing message queue and the activity
    /// timestamp are shared by all clients.
    /// </summary>
    public class SnppProtocol : IProtocolInterface
    {
        #region CLASS MEMBERS

        private PluginData.ConnectorInfo connectorInfo;
        private Weldador.ThreadBase.GlobalOptionsRecord globalSettings;
        /// <summary>
        /// Mirror of the module's open connections, kept in step by UpdateConnectionList. Each item
        /// carries its own read buffer, SNPP state, collected pager entries, message text and
        /// validation flag.
        /// </summary>
        private List<ConnectionInfo> connectionList = new List<ConnectionInfo>();

        /// <summary>
        /// Set through the Connection property after construction. Every send, receive, close,
        /// accept and log call goes through this field.
        /// </summary>
        private ICommunicationInterface connection;
        private Database database;

        private HTTPCallbacks httpCallback;
        /// <summary>
        /// Only created when the password list type is WebConnector, and ValidateUser only touches
        /// it on that same branch.
        /// </summary>
        private UserAuthentication userAuthentication;
        private string moduleName = "";

        /// <summary>
        /// Queue of accepted outgoing messages. Null means empty: AddMessageOutToList creates it on
        /// the first add, and GetMessageOutList hands it off and resets it to null.
        /// </summary>
        private ArrayList messageOutList = null;

        private ConnectorStatusInfo connectorStatus = new ConnectorStatusInfo();

        /// <summary>
        /// Stamped by HandleMessageOut for every pager entry it processes and read by
        /// AdvisedSleepTime. MinValue means nothing has been sent yet, so the advised sleep starts
        /// at -1.
        /// </summary>
        private DateTime lastHighActivity = DateTime.MinValue;
        private int highActivityTimeout = 30; // seconds

        #endregion

        #region CONSTRUCTOR

        public SnppProtocol(PluginData.ConnectorInfo connectorInfo,
            Database database,
            string moduleName,
            Weldador.ThreadBase.GlobalOptionsRecord globalSettings
            )
        {
            this.connectorInfo = connectorInfo;
            this.database = database;
            this.moduleName = moduleName;
            this.globalSettings = globalSettings;

            // The callback client is built once from the global options. ReloadGlobalOptions later
            // pushes changed settings into this same instance.
            httpCallback = new HTTPCallbacks(globalSettings.httpCallBacksWebPage,
                globalSettings.httpCallBacksUsePostMethod,
                globalSettings.httpCallBacksUseMinimalClient,
                globalSettings.httpCallBacksTimeout);

            // The password file is chosen by combining the global file list with this connector's
            // web connector id, and the admin password hash is passed along with it.
            if (connectorInfo.passwordListType == PluginData.PasswordListType.WebConnector)
            {
                userAuthentication = new UserAuthentication(
                    UserAuthentication.GetUserPasswordFilename(
                        globalSettings.usernamePasswordFileList,
                        connectorInfo.passwordListWebConnectorId),
                        globalSettings.adminPasswordHash);
            }
        }
        #endregion

        #region IProtocolInterface members

        public ICommunicationInterface Connection
        {
            set { this.connection = value; }
        }

        public ConnectorStatusInfo GetConnectorStatus()
        {
            // Delegates to the module, so the connection field must already be set.
            return connection.GetConnectorStatus();
        }

        public void ReloadGlobalOptions()
        {
            // Rereads the four HTTP callback settings from globalSettings and applies them to the
            // existing callback client instead of creating a new one.
            this.httpCallback.ChangeSettings(globalSettings.httpCallBacksWebPage,
                globalSettings.httpCallBacksUsePostMethod,
                globalSettings.httpCallBacksUseMinimalClient,
                globalSettings.httpCallBacksTimeout);
        }

        public int AdvisedSleepTime
        {
            get
            {
                // Returns 10 while a message was handled within the last highActivityTimeout
                // seconds, and -1 otherwise. For example, if a message is handled at time t, polls
                // before t+30 s get 10 and later polls get -1.
                int sleepTime = -1;

                if (DateTime.Now < this.lastHighActivity.AddSeconds(this.highActivityTimeout))
                    sleepTime = 10;
                return sleepTime;
            }
        }

        /// <summary>
        /// Works through every tracked connection once per call and never waits for more input. An
        /// incomplete line stays in readBuffer until a later call brings the rest.
        /// </summary>
        public Protocol.Response StateMachine()
        {
            Protocol.Response response = Protocol.Response.Busy;

            byte[] readBytes;
            string commandLine;
            string parameterList, pagerId;
            string[] cmdlFrag;
            string password;
            bool userValidated;
            // Built once per call, and cut to 74 characters at the check below before it is sent
            // to any new connection.
            string responseMessage = "220 " + Dns.GetHostName() + " " + globalSettings.applicationName + " SNPP Gateway Ready";
            bool dataComplete = false;
            bool connectionClosed = false;
            string errorCode = null;
            string errorText = null;

            // 
            // fetch all incoming data from the module 
            // 
            this.UpdateConnectionList();

            // A connection closed during this pass stays in connectionList until the next
            // UpdateConnectionList no longer finds it in the module's list.
            foreach (ConnectionInfo snppConnection in connectionList)
            {
                // receive incoming data from the web connection 
                readBytes = this.connection.ReceiveCommLine(snppConnection.connectionId);
                // add inputbuffer 
                if (readBytes.Length > 0)
                    snppConnection.readBuffer += System.Text.Encoding.GetEncoding(1252).GetString(readBytes, 0, readBytes.Length);

                // 
                // send a greeting when a connection is newly connected 
                // 
                if (snppConnection.snppState == ConnectionInfo.SNPPState.Connect)
                {
                    // Anything received before the greeting is thrown away, so those bytes are
                    // never parsed as commands.
                    snppConnection.readBuffer = "";

                    // Example: a 40-character host name and a 30-character application name give
                    // 4+40+1+30+19 = 94 characters, which is cut to 74, so the end of the text is
                    // lost.
                    if (responseMessage.Length > 74)
                        responseMessage = responseMessage.Substring(0, 74);

                    this.connection.SendComm(snppConnection.connectionId, responseMessage + "\r\n");
                    // The buffer was just emptied, so the command block below finds nothing for
                    // this connection on this pass.
                    snppConnection.snppState = ConnectionInfo.SNPPState.WaitForCommand;
                    // Starts the inactivity timer that is checked at the end of the loop.
                    snppConnection.lastLineActivity = DateTime.Now;
                }// snppState == Connect

                // 
                // handle incoming commands 
                // 
                if (snppConnection.readBuffer.Length > 0)
                {
                    // Only one command line is taken per pass. If a client sends several commands
                    // at once, they are handled one per StateMachine call.
                    if (snppConnection.snppState == ConnectionInfo.SNPPState.WaitForCommand)
                    {
                        // Nothing is parsed until a line ending has arrived. A partial command
                        // waits in the buffer.
                        if (snppConnection.readBuffer.Contains("\r") || snppConnection.readBuffer.Contains("\n"))
                        {
                            // Removes the line and its trailing whitespace from readBuffer. The
                            // result is empty when the buffer held only whitespace.
                            commandLine = this.GetSnppCommandLine(ref snppConnection.readBuffer, snppConnection);
                            if (commandLine != "")
                            {
                                // parse the command line 
                                if (commandLine.ToUpperInvariant().StartsWith("LOGI"))
                                {
                                    // LOGI, PAGE, MESS and DATA are matched with StartsWith on the
                                    // upper-cased line, so "page 123" and "PAGER 123" both count
                                    // as PAGE. SEND, RESE and QUIT must match the whole line.
                                    snppConnection.lastLineActivity = DateTime.Now;
                                    parameterList = this.GetSnppParameterList(commandLine).Trim();
                                    cmdlFrag = parameterList.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                    // Example: "LOGI user1 pw1" gives the parameter list "user1
                                    // pw1", userId "user1" and password "pw1". Extra tokens are
                                    // ignored, and userId is stored even if the check then fails.
                                    snppConnection.userId = (cmdlFrag.Length > 0) ? cmdlFrag[0].Trim() : "";
                                    password = (cmdlFrag.Length > 1) ? cmdlFrag[1].Trim() : "";

                                    // ValidateUser also writes its result into
                                    // snppConnection.userValidated, which the later commands test.
                                    if (this.ValidateUser(
                                        snppConnection,
                                        password,
                                        snppConnection.ipNumber,
                                        ref errorCode,
                                        ref errorText))
                                    {
                                        this.connection.SendComm(snppConnection.connectionId, "250 Login accepted\r\n");
                                    }
                                    else
                                    {
                                        this.connection.SendComm(snppConnection.connectionId, "421 Authentication error, connection closed\r\n");
                                        // A failed login ends the session. The closed item is only
                                        // dropped from connectionList by a later
                                        // UpdateConnectionList.
                                        this.connection.CloseConnection(snppConnection.connectionId);
                                    }
                                }
                                else if (commandLine.ToUpperInvariant().StartsWith("PAGE"))
                                {
                                    snppConnection.lastLineActivity = DateTime.Now;

                                    // PAGE is allowed after a successful LOGI, or at any time when
                                    // the connector does no password check.
                                    if (snppConnection.userValidated || connectorInfo.passwordListType == PluginData.PasswordListType.NoPasswordCheck)
                                    {
                                        parameterList = this.GetSnppParameterList(commandLine).Trim();
                                        userValidated = snppConnection.userValidated;
                                        if (userValidated == false)
                                        {
                                            // A PAGE line of the form "PAGE id pw" is split into a
                                            // pager ID and a password for this inline check.
                                            // ValidateUser records its outcome on the connection.
                                            cmdlFrag = parameterList.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                            pagerId = (cmdlFrag.Length > 0) ? cmdlFrag[0].Trim() : "";
                                            password = (cmdlFrag.Length > 1) ? cmdlFrag[1].Trim() : "";

                                            userValidated = this.ValidateUser(
                                                snppConnection,
                                                password,
                                                snppConnection.ipNumber,
                                                ref errorCode,
                                                ref errorText);

                                            if (userValidated && connectorInfo.passwordCheckWithEveryCall == false) // if the password should only be checked once
                                                snppConnection.userValidated = true;
                                        }

                                        if (userValidated)
                                        {
                                            this.connection.SendComm(snppConnection.connectionId, "250 Pager ID accepted\r\n");
                                            // The whole parameter text is stored, so "PAGE 5551234
                                            // pw" stores "5551234 pw", and HandleMessageOut splits
                                            // it again. Repeated PAGE commands add more recipients
                                            // to the same transaction.
                                            snppConnection.toNumberList.Add(parameterList);
                                        }
                                        else
                                        {
                                            this.connection.SendComm(snppConnection.connectionId, "550 Error, invalid Pager ID or Password\r\n");
                                        }

                                    }
                                    else
                                    {
                                        this.connection.SendComm(snppConnection.connectionId, "550 Error, login (LOGI) required\r\n");
                                    }

                                } // PAGE
                                else if (commandLine.ToUpperInvariant().StartsWith("MESS"))
                                {
                                    snppConnection.lastLineActivity = DateTime.Now;

                                    if (snppConnection.userValidated || connectorInfo.passwordListType == PluginData.PasswordListType.NoPasswordCheck)
                                    {
                                        // Only one message is allowed per transaction, until SEND
                                        // or RESE clears it. "MESS Hello world" stores "Hello
                                        // world". A bare "MESS" stores an empty string, so a later
                                        // MESS is still accepted.
                                        if (snppConnection.message == "")
                                        {
                                            snppConnection.message = this.GetSnppParameterList(commandLine);
                                            this.connection.SendComm(snppConnection.connectionId, "250 Message OK\r\n");
                                        }
                                        else
                                        {
                                            this.connection.SendComm(snppConnection.connectionId, "503 Error, message already entered\r\n");
                                        }
                                    }
                                    else
                                    {
                                        this.connection.SendComm(snppConnection.connectionId, "550 Error, login (LOGI) required\r\n");
                                    }
                                }
                                else if (commandLine.ToUpperInvariant().StartsWith("DATA"))
                                {
                                    snppConnection.lastLineActivity = DateTime.Now;

                                    if (snppConnection.userValidated || connectorInfo.passwordListType == PluginData.PasswordListType.NoPasswordCheck)
                                    {
                                        if (snppConnection.message == "")
                                        {
                                            // From here on, the bytes received are collected raw
                                            // by the WaitForData branch until an end marker
                                            // arrives.
                                            snppConnection.snppState = ConnectionInfo.SNPPState.WaitForData;
                                            this.connection.SendComm(snppConnection.connectionId, "354 Begin input, end with <CRLF>'.'<CRLF>\r\n");
                                        }
                                        else
                                        {
                                            this.connection.SendComm(snppConnection.connectionId, "503 Error, message already entered\r\n");
                                        }
                                    }
                                    else
                                    {
                                        this.connection.SendComm(snppConnection.connectionId, "550 Error, login (LOGI) required\r\n");
                                    }
                                }
                                else if (commandLine.ToUpperInvariant() == "SEND")
                                {
                                    snppConnection.lastLineActivity = DateTime.Now;

                                    if (snppConnection.userValidated || connectorInfo.passwordListType == PluginData.PasswordListType.NoPasswordCheck)
                                    {
                                        // Only the recipient list is tested here.
                                        if (snppConnection.toNumberList.Count > 0)
                                        {
                                            // The 250 reply is sent only when at least one entry
                                            // was accepted. Each rejected entry has already been
                                            // answered with its own 550 line by HandleMessageOut.
                                            if (this.HandleMessageOut(snppConnection, ref connectionClosed))
                                            {
                                                this.connection.SendComm(snppConnection.connectionId, "250 Message sent OK\r\n");
                                            }
                                            // The recipients and message are cleared whatever the
                                            // outcome, so a client has to start over with PAGE
                                            // after every SEND.
                                            snppConnection.toNumberList.Clear();
                                            snppConnection.message = "";
                                            // The flag holds the closeConnection value of the last
                                            // pager entry that HandleMessageOut processed.
                                            if (connectionClosed)
                                            {
                                                this.connection.SendComm(snppConnection.connectionId, "421 Message limit reached, connection closed\r\n");
                                                this.connection.CloseConnection(snppConnection.connectionId);
                                            }
                                        }
                                        else
                                        {
                                            this.connection.SendComm(snppConnection.connectionId, "503 Error, Pager ID or Message incomplete\r\n");
                                        }
                                    }
                                    else
                                    {
                                        this.connection.SendComm(snppConnection.connectionId, "550 Error, login (LOGI) required\r\n");
                                    }

                                } // SEND
                                else if (commandLine.ToUpperInvariant() == "RESE")
                                {
                                    snppConnection.lastLineActivity = DateTime.Now;

                                    if (snppConnection.userValidated || connectorInfo.passwordListType == PluginData.PasswordListType.NoPasswordCheck)
                                    {
                                        // Clears the transaction but keeps the login state.
                                        snppConnection.toNumberList.Clear();
                                        snppConnection.message = "";
                                        this.connection.SendComm(snppConnection.connectionId, "250 Reset OK\r\n");
                                    }
                                    else
                                    {
                                        this.connection.SendComm(snppConnection.connectionId, "550 Error, login (LOGI) required\r\n");
                                    }
                                }
                                else if (commandLine.ToUpperInvariant() == "QUIT")
                                {
                                    snppConnection.lastLineActivity = DateTime.Now;
                                    this.connection.SendComm(snppConnection.connectionId, "221 OK, goodbye\r\n");
                                    // The item is removed from connectionList on a later pass,
                                    // once the module no longer lists it.
                                    this.connection.CloseConnection(snppConnection.connectionId);
                                }
                                else
                                {
                                    // Also answers SEND, RESE or QUIT lines that carry extra text,
                                    // because those three need an exact match.
                                    this.connection.SendComm(snppConnection.connectionId, "500 Command not implemented\r\n");
                                }
                            }// commandLine != ""
                        }
                    } // WaitForCommand 

                    else if (snppConnection.snppState == ConnectionInfo.SNPPState.WaitForData)
                    {
                        // End markers are searched in this order: CRLF.CRLF, then CR.CR, then
                        // LF.LF. The buffer is cut where the marker starts, and anything after the
                        // marker is thrown away.
                        dataComplete = false;
                        if (snppConnection.readBuffer.Contains("\r\n.\r\n"))
                        {
                            dataComplete = true;
                            snppConnection.readBuffer = snppConnection.readBuffer.Substring(0, snppConnection.readBuffer.IndexOf("\r\n.\r\n"));
                        }
                        else if (snppConnection.readBuffer.Contains("\r.\r"))
                        {
                            dataComplete = true;
                            snppConnection.readBuffer = snppConnection.readBuffer.Substring(0, snppConnection.readBuffer.IndexOf("\r.\r"));
                        }
                        else if (snppConnection.readBuffer.Contains("\n.\n"))
                        {
                            dataComplete = true;
                            snppConnection.readBuffer = snppConnection.readBuffer.Substring(0, snppConnection.readBuffer.IndexOf("\n.\n"));
                        }

                        if (dataComplete)
                        {
                            // Removes dot-stuffing. For example, "a\r\n..b" becomes "a\r\n.b".
                            // Only the CRLF form is handled, and a dot at the very start of the
                            // text is kept.
                            snppConnection.message = snppConnection.readBuffer.Replace("\r\n.", "\r\n");
                            snppConnection.readBuffer = "";
                            // Goes back to command mode, so a later MESS or DATA gets a 503 until
                            // SEND or RESE clears the message.
                            snppConnection.snppState = ConnectionInfo.SNPPState.WaitForCommand;
                            this.connection.SendComm(snppConnection.connectionId, "250 Message OK\r\n");
                        }
                    }
                } // readBuffer.Length > 0

                // Runs on every pass, even with no input. It is skipped when
                // connectionTimeoutString is empty. After the close, lastLineActivity is reset so
                // the same connection is not timed out again before it leaves the list.
                if (this.connectorInfo.connectionTimeoutString != "" && this.IsTimeout(ref snppConnection.lastLineActivity, this.connectorInfo.connectionTimeout))
                {
                    this.AddTraceLog(CommunicationType.Information, snppConnection.ipNumber, "Connection inactivity timeout, connection closed.");
                    this.connection.SendComm(snppConnection.connectionId, "421 Inactivity timeout error, connection closed\r\n");
                    this.connection.CloseConnection(snppConnection.connectionId);
                    snppConnection.lastLineActivity = DateTime.Now;
                }

            }// foreach
            return response;
        }

        /// <summary>
        /// returns the next command line from the read buffer, or an empty string when none is complete
        /// </summary>
        string GetSnppCommandLine(ref string readBuffer, ConnectionInfo snppConnection)
        {
            // Example: the buffer "\r\nLOGI u p\r\nPAGE" gives startIndex 2 and endIndex 10, so it
            // returns "LOGI u p" and leaves "PAGE". When no line ending follows the command text,
            // the buffer is left as it is and an empty string is returned.
            string commandLine = "";
            string endOfCommandLine = "";
            int startIndex = -1, endIndex;

            for (int i = 0; i < readBuffer.Length; i++)
            {
                if ("\r\n \t".IndexOf(readBuffer[i]) == -1) // these chars are ignored
                {
                    startIndex = i;
                    break;
                }
            }

            if (startIndex != -1)
            {
                // Returns -1 when no line ending is found. A found ending always lies after
                // startIndex, so a value above 0 means it was found.
                endIndex = readBuffer.IndexOfAny(new char[] { '\r', '\n' }, startIndex);
                if (endIndex > 0)
                {
                    // The skipped leading whitespace is still written to the trace log as received
                    // text.
                    if (startIndex > 0)
                        this.AddTraceLog(CommunicationType.Receive, snppConnection.ipNumber, readBuffer.Substring(0, startIndex));

                    commandLine = readBuffer.Substring(startIndex, (endIndex - startIndex));
                    readBuffer = readBuffer.Substring(endIndex);
                    // Also removes the run of CR, LF, space and tab after the line, so the next
                    // call starts at the next command's first real character.
                    for (int i = 0; i < readBuffer.Length; i++)
                    {
                        if ("\r\n \t".IndexOf(readBuffer[i]) == -1) // these chars are ignored
                            break;

                        endOfCommandLine += readBuffer[i];
                    }
                    readBuffer = readBuffer.Substring(endOfCommandLine.Length);

                    // The trace entry contains the command together with the line ending it had.
                    this.AddTraceLog(CommunicationType.Receive, snppConnection.ipNumber, commandLine + endOfCommandLine);
                }
            }
            return commandLine;
        }

        string GetSnppParameterList(string commandLine)
        {
            string parameterList = "";
            // Command lines never start with whitespace, so the first space follows the command
            // word. Without a space, the result is an empty string.
            int sepPos = commandLine.IndexOf(" ");

            // Example: "PAGE  123  pw " gives "123  pw". The inner spacing is kept, and callers
            // split on spaces themselves.
            if (sepPos > 0)
                parameterList = commandLine.Substring(sepPos).Trim();

            return parameterList;
        }

        /// <summary>
        /// Handles each stored PAGE entry on its own. The HTTP callback may veto it first, then the
        /// whitelist may reject it. Accepted entries are queued, and each rejected entry gets its
        /// own 550 reply. Returns true if any entry was queued.
        /// </summary>
        bool HandleMessageOut(ConnectionInfo snppConnection, ref bool closeConnection)
        {
            bool messageAccepted = false;
            closeConnection = false;

            Weldador.PluginThread.MessageOutInfo messageOut;
            bool success;
            string[] cmdlFrag;
            string pagerId;

            foreach (string toData in snppConnection.toNumberList)
            {
                // The callback is used only when all three flags are on. If any of them is off,
                // success starts as true and the callback is skipped.
                success = !(globalSettings.httpCallBacksPostMessageOut && globalSettings.httpCallbacksEnabled && connectorInfo.enableHttpCallBacks);

                // set the high activity time controlling the activity timer
                this.lastHighActivity = DateTime.Now;

                pagerId = toData.Trim();
                // "5551234 pw" gives the pager ID "5551234". An empty entry leaves pagerId as the
                // trimmed empty string.
                cmdlFrag = toData.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (cmdlFrag.Length > 0)
                    pagerId = cmdlFrag[0].Trim();
                string password = (cmdlFrag.Length > 1) ? cmdlFrag[1].Trim() : "";

                // context
                messageOut = new Weldador.PluginThread.MessageOutInfo();
                messageOut.from = snppConnection.from;
                // The final address is built from the connector's number template, and the
                // whitelist below checks this result rather than the raw pager ID.
                messageOut.to = Weldador.PluginThread.GetToAddressFromTemplate(connectorInfo.numberTemplate, pagerId);
                messageOut.message = snppConnection.message;
                // Pre-increment, so the first message of a session gets 1 and each later one gets
                // the next number.
                messageOut.sessionCount = ++snppConnection.messageOutSessionCount;
                if (snppConnection.userId != null)
                    messageOut.userId = snppConnection.userId;

                // http callback 
                if (success == false)
                {
                    // The callback's answer replaces success, so a veto here also skips the
                    // whitelist check below.
                    success = this.httpCallback.SendMessageOutCallback(moduleName, messageOut, snppConnection.ipNumber, globalSettings.httpCallBacksMessageOutResponse, true);

                    if (messageOut.httpCallbackInfo != "")
                    {
                        this.AddTraceLog(CommunicationType.Information,
                            "", "");
                        this.AddTraceLog(CommunicationType.Information,
                            "", messageOut.httpCallbackInfo);
                        this.AddTraceLog(CommunicationType.Information,
                            "", "    query:     " + messageOut.httpCallbackQuery);
                        this.AddTraceLog(CommunicationType.Information,
                            "", "    result:    " + messageOut.httpCallbackResult);
                        this.AddTraceLog(CommunicationType.Information,
                            "", "    action:    " + (success ? "message accepted" : "message blocked"));
                    }

                    if (messageOut.httpCallbackException != null)
                    {
                        // The log text states the configured httpCallBacksMessageOutResponse
                        // setting, so it reads "accepted" or "blocked" according to that option.
                        string exceptionMessage = "HTTP callback 'message_out' failed, " + (globalSettings.httpCallBacksMessageOutResponse ? "message accepted." : "message blocked.");
                        this.AddEventLog(exceptionMessage, messageOut.httpCallbackException.ToString());
                        this.AddTraceLog(CommunicationType.Information,
                            "", "    exception: " + exceptionMessage + " " + messageOut.httpCallbackException.Message);
                    }
                }

                // local CSV white list?
                if (success == true && connectorInfo.numberWhitelist.Length > 0)
                {
                    // An empty whitelist means no check is made. Otherwise a failed check produces
                    // an event log entry, a trace log entry and a 550 reply.
                    success = BlackWhiteList.CheckWhiteList(messageOut.to, connectorInfo.numberWhitelist);

                    // insert EventLog entry
                    if (success == false)
                    {
                        string message = string.Format(Resources.GetString("InvalidDestinationNumber"), messageOut.to);
                        this.AddEventLog(message, "");
                        this.AddTraceLog(CommunicationType.Information, "", message);
                    }
                }

                // save in list
                if (success)
                {
                    this.AddMessageOutToList(messageOut);
                    // Stays true once set, even if later entries are rejected.
                    messageAccepted = true; // one message is enough to set the variable to true
                }
                else
                {
                    string errorString = string.Format("550 Failed, message to Pager ID \"{0}\" rejected", messageOut.to);
                    this.connection.SendComm(snppConnection.connectionId, errorString + "\r\n");
                    this.AddEventLog(errorString, "");
                }

                // Overwritten for every entry, so only the last processed entry's flag reaches the
                // caller.
                closeConnection = messageOut.closeConnection; // the close connection flag is always controlled by the HTTP interface
            }

            return messageAccepted;
        }

        /// <summary>
        /// removes old connections and adds new connections
        /// </summary>
        void UpdateConnectionList()
        {
            // First adds module connections that are not yet tracked, then drops tracked ones the
            // module no longer lists.
            bool success;
            ArrayList removeList = new ArrayList();
            bool connect;
            string httpUrl;
            string authUserName = "";

            string authenticationCallback = "", authenticationCallbackQuery = "", authenticationCallbackResult = "";

            ArrayList comList = connection.GetConnectionList();
            // A null list from the module means no change on this pass.
            if (comList != null)
            {
                // new connections
                foreach (string connectionId in comList)
                {
                    success = false;
                    foreach (ConnectionInfo snppConnection in connectionList)
                    {
                        if (snppConnection.connectionId == connectionId)
                        {
                            success = true;
                            break;
                        }
                    }

                    if (success == false) // connect a new list item
                    {
                        connect = true;
                        httpUrl = connection.GetRemoteAddress(connectionId); // url = ip number
                        authUserName = "";

                        // New connections are checked by the HTTP callback only when callbacks are
                        // enabled globally, the password list type is HTTPCallback and a remote
                        // address is known. Otherwise they are accepted.
                        if (this.globalSettings.httpCallbacksEnabled && connectorInfo.passwordListType == PluginData.PasswordListType.HTTPCallback && httpUrl != "")
                        {
                            // authUserName comes back from the callback and becomes the
                            // connection's userId.
                            connect = httpCallback.AcceptConnection(moduleName, ref authUserName, httpUrl, ref authenticationCallback, ref authenticationCallbackQuery, ref authenticationCallbackResult);

                            if (authenticationCallback != "")
                            {
                                this.AddTraceLog(CommunicationType.Information, "", authenticationCallback);
                                this.AddTraceLog(CommunicationType.Information, "", "    query:  " + authenticationCallbackQuery);
                                this.AddTraceLog(CommunicationType.Information, "", "    result: " + authenticationCallbackResult);
                            }

                            // accept the connection
                            this.connection.AcceptConnection(connectionId, connect);
                        }
                        else
                        {
                            // accept the connection
                            this.connection.AcceptConnection(connectionId, true);
                        }

                        // Connections that were refused are told so through AcceptConnection and
                        // are not tracked.
                        if (connect)
                        {
                            ConnectionInfo snppConnection = new ConnectionInfo();
                            snppConnection.connectionId = connectionId;
                            snppConnection.userId = authUserName;
                            snppConnection.ipNumber = connection.GetRemoteAddress(connectionId);

                            if (connectorInfo.modemEmulation)
                            {
                                // This state is set for modem modes. The SNPP handling in
                                // StateMachine reads only snppState.
                                snppConnection.state = ConnectionInfo.State.ModemEmulationMode;
                                this.AddTraceLog(CommunicationType.Information, snppConnection.ipNumber, "Modem emulation command mode initiated.");
                            }
                            else if (connectorInfo.modemConnected)
                            {
                                snppConnection.state = ConnectionInfo.State.ModemCommandMode;
                                this.AddTraceLog(CommunicationType.Information, snppConnection.ipNumber, "Waiting for incoming modem connections.");
                            }
                            else
                            {
                                snppConnection.state = ConnectionInfo.State.Connected;
                            }

                            snppConnection.connectorInfo = connectorInfo;
                            this.connectionList.Add(snppConnection);
                        }
                    } //if (success == false)
                }

                // remove removed connections
                if (connectionList.Count != comList.Count)
                {
                    foreach (ConnectionInfo snppConnection in this.connectionList)
                    {
                        success = false;
                        foreach (string connectionId in comList)
                        {
                            if (snppConnection.connectionId == connectionId)
                            {
                                success = true;
                                break;
                            }
                        }

                        // Collected first and removed afterwards, because connectionList cannot be
                        // changed while it is being enumerated.
                        if (success == false)
                            removeList.Add(snppConnection);
                    }

                    // when this foreach is run all closed connections have been removed
                    foreach (ConnectionInfo snppConnection in removeList)
                        this.connectionList.Remove(snppConnection);
                }
            }
        }

        /// <summary>
        /// Chooses the check by password list type: none, HTTP callback or password file. Any other
        /// type yields false.
        /// </summary>
        bool ValidateUser(ConnectionInfo snppConnection, string password, string ipNumber, ref string errorCode, ref string errorText)
        {
            bool result = false;
            string authenticationCallback = "";
            string authenticationCallbackQuery = "";
            string authenticationCallbackResult = "";

            if (connectorInfo.passwordListType == PluginData.PasswordListType.NoPasswordCheck)
            {
                // accept all
                result = true;
            }
            else if (connectorInfo.passwordListType == PluginData.PasswordListType.HTTPCallback)
            {
                // The HTTP check may rewrite snppConnection.userId through the ref argument.
                result = this.httpCallback.ValidateUser(moduleName, ref snppConnection.userId, password, ipNumber,
                        ref authenticationCallback,
                        ref authenticationCallbackQuery,
                        ref authenticationCallbackResult,
                        ref errorCode,
                        ref errorText,
                        null);

                if (authenticationCallback != "")
                {
                    this.AddTraceLog(CommunicationType.Information, "", authenticationCallback);
                    this.AddTraceLog(CommunicationType.Information, "", "    query:  " + authenticationCallbackQuery);
                    this.AddTraceLog(CommunicationType.Information, "", "    result: " + authenticationCallbackResult);
                }
            }
            else if (connectorInfo.passwordListType == PluginData.PasswordListType.WebConnector)
            {
                // The password file check may also rewrite userId through its ref argument.
                if (userAuthentication.ValidateUser(ref snppConnection.userId, password))
                {
                    result = true;
                }
            }

            // flag this connection as validated
            snppConnection.userValidated = result;
            // The flag is overwritten on every call, so a failed check clears an earlier success.
            return result;
        }

        /// <summary>
        /// Example: with a 60 s timeout, 30 s since the last activity gives false and 61 s gives
        /// true. If the clock has moved back so startTime is in the future, startTime is reset to
        /// now and the timer counts from there.
        /// </summary>
        bool IsTimeout(ref DateTime startTime, TimeSpan timoutValue)
        {
            bool result = false;

            DateTime nowTime = DateTime.Now;

            // compare
            if (nowTime.Subtract(startTime) > timoutValue)
                result = true;

            // adjust the local clock back or forward
            if (DateTime.Now.Subtract(startTime) < new TimeSpan(0, 0, 0))
                startTime = DateTime.Now;

            return result;
        }

        public ArrayList GetMessageOutList()
        {
            // Returns null when nothing is queued. Otherwise it returns a new list and empties the
            // queue, so each message is handed out only once.
            ArrayList list = null;

            if (this.messageOutList != null)
            {
                list = new ArrayList();
                list.AddRange(this.messageOutList);
                this.messageOutList = null;
            }

            return list;
        }

        private void AddMessageOutToList(PluginThread.MessageOutInfo messageOut)
        {
            Database.MessageOutResultRecord dummy = new Database.MessageOutResultRecord();

            // The list is created only on the first add.
            if (this.messageOutList == null)
                this.messageOutList = new ArrayList();

            this.messageOutList.Add(messageOut);
        }

        #region EVENT LOG & TRACE LOG
        /// <summary>
        /// The event log and trace log methods all forward to the module, so Connection must be set
        /// before they are used.
        /// </summary>
        public ArrayList GetEventList()
        {
            return connection.GetEventList();
        }

        public void AddEventLog(string eventString, string eventTrace)
        {
            connection.AddEventLog(eventString, eventTrace);
        }

        public ArrayList GetTraceLogList()
        {
            return connection.GetTraceLogList();
        }

        void AddTraceLog(CommunicationType communicationType, string ipNumber, string communicationLog)
        {
            connection.AddTraceLog(communicationType, ipNumber, communicationLog);
        }
        #endregion


        #endregion
    }
}
