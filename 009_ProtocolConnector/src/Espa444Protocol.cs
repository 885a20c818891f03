using System;
using System.Windows.Forms;
using System.Threading;
using System.Collections;
using System.Text;
using static ProtocolConnector.PluginData;
using Weldador;


namespace ProtocolConnector
{
    /// <summary>
    /// Implements the ESPA 4.4.4 link as a polled device. Bytes received from the connection build
    /// up in connectionResponse, and each StateMachine call consumes as much of that text as the
    /// current state can handle.
    /// </summary>
    public class Espa444Protocol : IProtocolInterface
    {
        /// <summary>
        /// Control characters of the ESPA 4.4.4 framing. SOH, STX and ETX delimit a data block.
        /// EOT, ENQ, ACK and NAK drive the polling dialogue. RS separates data records and US
        /// separates a record's identifier from its value.
        /// </summary>
        const char ESPA_444_SOH = '\u0001';
        const char ESPA_444_STX = '\u0002';
        const char ESPA_444_ETX = '\u0003';
        const char ESPA_444_EOT = '\u0004';
        const char ESPA_444_ENQ = '\u0005';
        const char ESPA_444_ACK = '\u0006';
        const char ESPA_444_NAK = '\u0015';
        const char ESPA_444_RS = '\u001E';
        const char ESPA_444_US = '\u001F';

        ConnectorInfo connectorInfo;
        System.TimeSpan timeoutPacket = new System.TimeSpan(0, 0, 5); //5s
        DateTime lastSendTime = DateTime.Now;
        State state = State.ConnectionLost;
        string connectionResponse = "";
        string espaMasterDeviceId = "1";
        ConnectorStatusInfo connectorStatus = new ConnectorStatusInfo();
        DateTime lastPollReceived = DateTime.Now;
        TimeSpan connectionTimeout = new TimeSpan(0, 0, 0, 60); //60s
        ICommunicationInterface connection;
        Database database;
        Weldador.ThreadBase.GlobalOptionsRecord globalSettings;
        Weldador.HTTPCallbacks httpCallback;
        ArrayList messageOutList;
        ArrayList CallDataBlockList = new ArrayList();
        DateTime lastHighActivity = DateTime.Now;
        /// <summary>
        /// Seconds after the last received data block during which AdvisedSleepTime asks for fast
        /// polling.
        /// </summary>
        int highActivityTimeout = 30; 
        string moduleName = "";

        public Espa444Protocol(ConnectorInfo connectorInfo, Database database, string moduleName, Weldador.ThreadBase.GlobalOptionsRecord globalSettings)
        {
            this.connectorInfo = connectorInfo;
            this.database = database;
            this.moduleName = moduleName;
            this.globalSettings = globalSettings;
            this.httpCallback = new Weldador.HTTPCallbacks(globalSettings.httpCallBacksWebPage, globalSettings.httpCallBacksUsePostMethod, globalSettings.httpCallBacksUseMinimalClient, globalSettings.httpCallBacksTimeout);
            
            // espaConnectionTimeout is in seconds, for example 60 gives a 60 second window without
            // polls before the link is declared lost.
            connectionTimeout = new TimeSpan(0, 0, connectorInfo.espaConnectionTimeout);

            //Timeout set to 0, never timeout, always active
            if (connectorInfo.espaConnectionTimeout <= 0)
            {
                // With no timeout configured, the connector is marked active from the start,
                // because the timeout check in StateMachine never runs to change it.
                this.connectorStatus.active = true;
                this.connectorStatus.statusMessage = "";
            }
        }
        
        #region IProtocolInterface Members

        /// <summary>
        /// Sets the communication connection object.
        /// </summary>
        public ICommunicationInterface Connection
        {
            set
            {
                this.connection = value;
            }
        }

        /// <summary>
        /// Gets the active status and an optional status message for this protocol instance.
        /// </summary>
        public ConnectorStatusInfo ConnectorStatus
        {
            get
            {
                return this.connectorStatus;
            }
        }

        /// <summary>
        /// Gets the recommended amount of milliseconds the application should sleep before the next call to the protocol.
        /// </summary>
        public int AdvisedSleepTime
        {
            get
            {
                int sleepTime = -1;
                // Returns 50 ms while data blocks arrived within the last highActivityTimeout
                // seconds, otherwise -1.
                if (DateTime.Now < lastHighActivity.AddSeconds(highActivityTimeout))
                {
                    sleepTime = 50;
                }
                return sleepTime;
            }
        }

        /// <summary>
        /// Re-reads and applies all global module settings.
        /// </summary>
        public void ReloadGlobalOptions()
        {
            // Pushes the current global callback settings into the existing HTTPCallbacks
            // instance, so changes apply without recreating this protocol object.
            httpCallback.ChangeSettings(globalSettings.httpCallBacksWebPage, globalSettings.httpCallBacksUsePostMethod, globalSettings.httpCallBacksUseMinimalClient, globalSettings.httpCallBacksTimeout);
        }

     
        /// <summary>
        /// Runs one step of the protocol. The step is the timeout check followed by
        /// DefaultStateMachine. It returns ConnectionLost once when the poll timeout expires,
        /// otherwise whatever DefaultStateMachine returns.
        /// </summary>
        public Protocol.Response StateMachine()
        {
            Protocol.Response status = Protocol.Response.Busy;

            //If connection is lost. Keep updating the connection timout every loop until there is a new connection made
            //Handles problems with connections being closed on the gateway side, checking the diff of last time and now always returns 0 diff and is never called
            if (state == State.ConnectionLost)
            {
                // The timer stays pinned to now while disconnected, so the first poll window after
                // reconnecting starts fresh rather than expiring at once.
                lastPollReceived = DateTime.Now;
            }

            //Check for connection timout
            if (state != State.ConnectionLost && connectorInfo.espaConnectionTimeout > 0 && IsTimeout(ref lastPollReceived, connectionTimeout))
            {
                connectorStatus.active = false;
                connectorStatus.statusMessage = Resources.GetString("Connector.Status.ESPA444ConnectionTimeout");

                AddEventLog(Resources.GetString("Connector.Status.ESPA444ConnectionTimeout"), "");

                //If alarm is enabled and a connection timeout occures this part will generate an automatically alarm message
                if (connectorInfo.espaTimeoutAlarm)
                {
                    // The alarm list may use commas or semicolons. Empty entries and
                    // whitespace-only entries are skipped, so an empty list sends nothing.
                    string[] alarmNumberList = this.connectorInfo.espaTimeoutAlarmNumberList.Split(new Char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);

                    foreach (string alarmNumber in alarmNumberList)
                    {
                        if (alarmNumber.Trim() != "")
                        {
                            PluginThread.MessageOutInfo messageOutInfo = new PluginThread.MessageOutInfo();

                            messageOutInfo.to = alarmNumber.Trim();
                            messageOutInfo.message = this.connectorInfo.espaTimeoutAlarmMessage;

                            // Alarm messages go through the same callback and whitelist checks as
                            // received calls, so a number outside the whitelist is not alerted.
                            HandleMessageOut(messageOutInfo);
                        }
                    }
                }

                status = Protocol.Response.ConnectionLost;
                // Unprocessed input is discarded so stale bytes from the lost session are not
                // parsed after reconnecting.
                connectionResponse = "";
                state = State.ConnectionLost;
            }

            if (status != Protocol.Response.ConnectionLost)
            {
                status = DefaultStateMachine();
            }

            return status;
        }


        /// <summary>
        /// Executes the Default state machine.
        /// </summary>
        Protocol.Response DefaultStateMachine()
        {      
            // Nothing in this method changes returnStatus, so it always returns Busy.
            Protocol.Response returnStatus = Protocol.Response.Busy;
            EspaDataBlock espaDataBlock = null;
            string newEspaDataBlock = null;

            int stateCharactersHandled = 0;

            byte[] readBufferBytes;
            string readBufferString;

            //Read a line of characters from server
            readBufferBytes = connection.ReceiveCommLine();

            // ReceiveCommLine returns an empty array when nothing was read, so the buffer only
            // grows when data arrived.
            if (readBufferBytes.Length > 0)
            {
                readBufferString = System.Text.Encoding.ASCII.GetString(readBufferBytes);
                    AddTraceLog(CommunicationType.Receive, readBufferString);
                    connectionResponse = connectionResponse + readBufferString;
            }

            // The loop repeats while a pass consumed characters from connectionResponse. This lets
            // several frames that arrived together be handled in one call. It stops as soon as a
            // pass leaves the buffer length unchanged.
            do
            {
                // This is the buffer length before this pass. The loop condition compares against
                // it to detect progress.
                stateCharactersHandled = connectionResponse.Length;

                //Mode: Idle, look for EOT or ENQ
                if (state == State.Idle || state == State.ConnectionLost)
                { 
                    // Characters before the EOT or ENQ form the polled address, for example "2"
                    // followed by ENQ polls address 2.
                    string controlPollAddress = "";
                    foreach (char characterToCheck in connectionResponse)
                    {
                        if (characterToCheck == (char)ESPA_444_EOT)
                        { 
                            // The address is read from the start of the buffer, so its length plus
                            // one is exactly the text up to and including the EOT. Anything before
                            // the EOT is dropped with it.
                            this.connectionResponse = this.connectionResponse.Substring(controlPollAddress.Length + 1);
                            break;
                        }
                        else if (characterToCheck == (char)ESPA_444_ENQ)
                        {
                            //Check if the poll is from a temporary master
                            if (controlPollAddress == this.connectorInfo.espaDeviceAddress.ToString())
                            { 
                                /* The paging device has been polled by a temporary master.
                                 * Behave as if the master had sent the temporary master
                                 * address and enter into temporary master mode. */

                                this.connectorStatus.active = true;
                                this.connectorStatus.statusMessage = "";
                                // Being polled counts as a sign of life for the connection
                                // timeout.
                                this.lastPollReceived = DateTime.Now;

                                // No data is consumed beyond the poll itself. The TemporaryMaster
                                // block below runs in the same pass.
                                this.state = State.TemporaryMaster;
                            }				
                            else
                            {
                                /* The paging device has been polled by the master (or the control
                                 * station). Enter into master active mode and "respond" with the ENQ
                                 * character (actually a NUL). */

                                this.espaMasterDeviceId = controlPollAddress; //Id given from the system
                                // The next ENQ in MasterActive tells whether this device is the
                                // selected slave.
                                this.state = State.MasterActive;
                            }

                            this.connectionResponse = this.connectionResponse.Substring(controlPollAddress.Length + 1);                     
                            break;
                        }   
                        else
                        {
                            controlPollAddress = controlPollAddress + characterToCheck;
                        }   
                    }
                }                   
                    
                //Mode: Temporary Master, Check for data to send, send ENQ sign check if it is ACK
                if (state == State.TemporaryMaster)
                {
                    // Queued status replies are sent one per mastership. The ENQ selects the
                    // address stored in the first queued block.
                    if (this.CallDataBlockList.Count > 0)
                    {
                        // Substitutes "1" for an empty master id. The ENQ below uses the address
                        // stored in the queued block, not this field.
                        if (espaMasterDeviceId == "")
                            espaMasterDeviceId = "1";
                        
                        connection.SendComm(((EspaDataBlock)CallDataBlockList[0]).masterDeviceAddress + ESPA_444_ENQ.ToString());
                        // The send does not consume input. The wait state below runs in the same
                        // pass against whatever is already buffered.
                        state = State.TemporaryMasterWaitForAck;
                    }
                    else
                    {
                        //Nothing to send, send EOT and go back to idle
                        connection.SendComm(ESPA_444_EOT.ToString());
                        state = State.Idle;
                    }
                }

                //TemporaryMasterWaitForAck, check for ACK or EOT on connection
                if (state == State.TemporaryMasterWaitForAck)
                {
                    // Any characters before the ACK, EOT or NAK are collected as the responder's
                    // address and are discarded with it.
                    string returnAddress = "";
                    foreach (char characterToCheck in connectionResponse)
                    {
                        if (characterToCheck == (char)ESPA_444_EOT)
                        { 
                            this.connectionResponse = this.connectionResponse.Substring(returnAddress.Length + 1);
                            connection.SendComm(ESPA_444_EOT.ToString());
                            state = State.Idle;
                            break;
                        }
                        else if (characterToCheck == (char)ESPA_444_ACK)
                        { 
                            this.connectionResponse = this.connectionResponse.Substring(returnAddress.Length + 1);

                            if (CallDataBlockList.Count > 0)
                            {
                                espaDataBlock = (EspaDataBlock) CallDataBlockList[0];
                                // Sends the full block with SOH, ETX and checksum. Then the block
                                // is removed from the queue, so a block is sent only once,
                                // whatever the reply.
                                connection.SendComm(espaDataBlock.ToString());
                                CallDataBlockList.RemoveAt(0);
                            }
                            else
                            {   //should never enter this loop, just for extra security
                                connection.SendComm(ESPA_444_EOT.ToString());
                                state = State.Idle;
                            }
                            // After the block is sent the state stays TemporaryMasterWaitForAck.
                            // The next ACK sends the following queued block, and EOT or NAK ends
                            // the dialogue.
                            break;
                        }
                        else if (characterToCheck == (char)ESPA_444_NAK)
                        {
                            // Remove response from stream, end the dialog with EOT and go back to idle
                            connectionResponse = connectionResponse.Substring(returnAddress.Length + 1);
                            // A NAK ends the dialogue without resending the block, because it was
                            // already removed from the queue after its ACK.
                            connection.SendComm(ESPA_444_EOT.ToString());
                            state = State.Idle;
                            break;
                        }   
                        else
                        {
                            returnAddress = returnAddress + characterToCheck;
                        }   
                    }
                }

                //MasterActive, Check if received data packages from master, the packages may only be sent to this address
                if (state == State.MasterActive)
                {
                    // Data blocks may only be accepted when the master's selecting ENQ carries
                    // this device's address.
                    string masterAddress = "";
                    foreach (char characterToCheck in connectionResponse)
                    {
                        if (characterToCheck == (char)ESPA_444_EOT)
                        { 
                            this.connectionResponse = this.connectionResponse.Substring(masterAddress.Length + 1);
                            state = State.Idle;
                            break;
                        }
                        else if (characterToCheck == (char)ESPA_444_ENQ)
                        {
                            this.connectionResponse = this.connectionResponse.Substring(masterAddress.Length + 1);

                            //Check if the data package is going in to the right address
                            if (masterAddress == this.connectorInfo.espaDeviceAddress.ToString())
                            {
                                // The ACK accepts the selection. From here the master sends data
                                // blocks, each answered with ACK or NAK below.
                                connection.SendComm(ESPA_444_ACK.ToString());//Stay online, No need to send EOT when listening to master
                                
                                this.connectorStatus.active = true;
                                this.connectorStatus.statusMessage = "";
                                this.lastPollReceived = DateTime.Now; //No more timeout, master slave relation
                                state = State.Slave;
                            }  

                            break;
                        }   
                        else
                        {
                            masterAddress = masterAddress + characterToCheck;
                        }
                    }
                }


                //Mode: Slave, receive data packages from master
                if (state == State.Slave)
                {
                    // Returns null until a complete block has arrived, meaning SOH, STX, ETX and
                    // the checksum character after ETX.
                    newEspaDataBlock = EspaDataBlock.GetDataBlockString(connectionResponse); 
                    if (newEspaDataBlock != null)
                    {
                        /* set the highActivity timeout so the main thread calls the protocol StateMachine faster, because the gateway is 
                         * actually doing something */
                        this.lastHighActivity = DateTime.Now;                 
                        
                        // Drops everything up to the first ETX plus the one checksum character
                        // after it. This assumes the extracted block is the first one in the
                        // buffer.
                        this.connectionResponse = this.connectionResponse.Substring(this.connectionResponse.IndexOf(ESPA_444_ETX.ToString()) + 2);
                        // The checksum is checked again inside Import. A block failing here gets a
                        // NAK and a checksum error log, not a format error log.
                        if (EspaDataBlock.HasValidChecksum(newEspaDataBlock))
                        {
                            //Handle received message

                            try
                            {
                                if (espaMasterDeviceId == "")
                                {
                                    espaMasterDeviceId = "1";
                                }

                                // Import returns null for structural problems. The catch maps any
                                // exception to the same NAK path.
                                espaDataBlock = EspaDataBlock.Import(newEspaDataBlock, espaMasterDeviceId);
                            }
                            catch
                            {
                                espaDataBlock = null;
                            }

                            if (espaDataBlock != null)
                            {
                                // ACK means the block was a call (header 1) or a status request
                                // answered by the configured mode. Anything else, including
                                // NeverRespond, is answered with NAK.
                                if (HandleEspaDataBlock(espaDataBlock))
                                {
                                    connection.SendComm(ESPA_444_ACK.ToString());
                                }
                                else
                                {
                                    connection.SendComm(ESPA_444_NAK.ToString());
                                }
                            }
                            else
                            {
                                //invalid data block security
                                connection.SendComm(ESPA_444_NAK.ToString());
                                // Control characters are written out as names in the log, so the
                                // raw frame stays readable.
                                AddEventLog(string.Format(Resources.GetString("ESPA.Error.DataBlockFormat"), EspaDataBlock.GetSanitizedEspaString(newEspaDataBlock)), "");
                            }
                        }
                        else
                        {
                            //invalid checksum / checksum error
                            connection.SendComm(ESPA_444_NAK.ToString());
                            AddEventLog(string.Format(Resources.GetString("ESPA.Error.DataBlockChecksum"), EspaDataBlock.GetSanitizedEspaString(newEspaDataBlock)), "");
                        }
                    }

                    // Checked even when no block was completed, so an EOT from the master ends the
                    // slave session with a block still partly received.
                    if (this.connectionResponse.IndexOf(ESPA_444_EOT.ToString()) >= 0)
                    { 
                        // Everything before and including the EOT is discarded, which includes any
                        // incomplete block.
                        this.connectionResponse = this.connectionResponse.Substring(this.connectionResponse.IndexOf(ESPA_444_EOT.ToString()) + 1);
                        state = State.Idle;
                    }
                }
            } while (connectionResponse.Length != stateCharactersHandled);
                    
            return returnStatus;
        } // end DefaultStateMachine()
        #endregion


        /// <summary>
        /// Handles a received ESPA datablock.
        /// </summary>
        /// <param name="espaDataBlock">The received ESPA datablock.</param>
        /// <returns>True if the messageOut was valid and handled, false otherwise.</returns>
        bool HandleEspaDataBlock(EspaDataBlock espaDataBlock)
        {
            bool retValue = false;
            // Holds the guid of the last recipient's message only. The stored result record for a
            // multi-address call is keyed by that one guid.
            string messageGuid = "";

            if (espaDataBlock.header == "1" && espaDataBlock.callAddress != null)
            {
                // One call may name several addresses separated by commas or semicolons. Each
                // becomes its own outgoing message.
                string[] toList = espaDataBlock.callAddress.Split(new Char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);

                foreach (string to in toList)
                {
                    PluginThread.MessageOutInfo messageOutInfo = new PluginThread.MessageOutInfo();

                    messageOutInfo.to = to.Trim();
                    messageOutInfo.from = espaDataBlock.masterDeviceAddress;
                    // Holds the sanitized STX..ETX content. A later status request is matched on
                    // this text.
                    messageOutInfo.userInfo = espaDataBlock.messageDetails;
                    
                    if (espaDataBlock.displayMessage != null)
                        messageOutInfo.message = espaDataBlock.displayMessage;

                    // The ESPA priority is used only when the connector has no default priority
                    // configured, meaning defaultPriority is 0.
                    if (espaDataBlock.priority != null && connectorInfo.defaultPriority == 0)
                    {	//if no default priority exist in connector,   Default Priority: 0=using espa, 1=high, 2=normal, 3=low, 4=lowest
                        //1 = High priority,  2 = Normal priority
                        //Change from ESPA value to the gateway priority value
                        if (espaDataBlock.priority == "2")
                            messageOutInfo.priority = 1;
                        // ESPA priorities other than "1" and "2" leave the message priority
                        // unchanged.
                        if (espaDataBlock.priority == "1")
                            messageOutInfo.priority = 2;
                    }

                    messageGuid = messageOutInfo.messageGuid;
                    HandleMessageOut(messageOutInfo);
                }

                // The record is stored only in the two modes that look it up later. Failures are
                // logged and do not turn the call into a NAK.
                if (connectorInfo.espaStatusResponseMode == ESPAStatusResponseMode.PositiveWhenSent || connectorInfo.espaStatusResponseMode == ESPAStatusResponseMode.PositiveWhenReceived)
                {
                    // store the message details so a later status request can be answered
                    try
                    {
                        Database.MessageOutResultRecord messageOutResultRecord = new Database.MessageOutResultRecord();
                        messageOutResultRecord.messageId = messageGuid;
                        messageOutResultRecord.espaMessageDetails = espaDataBlock.messageDetails;
                        messageOutResultRecord.toAddress = espaDataBlock.callAddress;
                        messageOutResultRecord.messageText = espaDataBlock.displayMessage;

                        ArrayList messageOutResultList = new ArrayList();
                        messageOutResultList.Add(messageOutResultRecord);
                        database.AddMessageOutResultRecordList(messageOutResultList);
                    }
                    catch (Exception exception)
                    {
                        AddEventLog(exception.Message, exception.ToString());
                    }
                }

                retValue = true;
            }
            else if (espaDataBlock.header == "3")
            {
                if (connectorInfo.espaStatusResponseMode == ESPAStatusResponseMode.AlwaysPositive)
                {
                    /* Always respond positive */
                    espaDataBlock.header = "2";
                    // In AlwaysPositive mode the reply is always call status "3", without any
                    // lookup.
                    espaDataBlock.callStatus = "3";

                    CallDataBlockList.Add(espaDataBlock);
                }
                else if (connectorInfo.espaStatusResponseMode == ESPAStatusResponseMode.PositiveWhenSent)
                {
                    /* response sent when message is sent */
                    espaDataBlock.header = "2";
                    // "5" stays the answer when no record matches the message details or the
                    // lookup throws.
                    espaDataBlock.callStatus = "5"; // always send negative reply "5", and wait for  
                                                    // message result to have arrived from gatekeeper.

                    // Will reply back with the following status:
                    // "5": Submission negative, if no result has arrived yet (pending), or arrived within 
                    //		       the default delay and the result was not positive (ie. status < 200).
                    //
                    // "2": Delivery pending, if the message was "sent" within the default delay
                    //
                    // "3": Submission positive, if the message was sent withing the default delay

                    try
                    {
                        Database.MessageOutResultRecord message = database.GetMessageOutResultFromMessageDetails(espaDataBlock.messageDetails);

                        if (message != null)
                        {
                            // Example for this mode: status code 150 gives "2", code 250 gives "3"
                            // and code 404 gives "5". A non-numeric code throws, so the reply
                            // stays "5".
                            if (System.Convert.ToInt64(message.statusCode) < 200)
                                espaDataBlock.callStatus = "2";
                            else if (System.Convert.ToInt64(message.statusCode) >= 200 && System.Convert.ToInt64(message.statusCode) <= 299)
                                espaDataBlock.callStatus = "3";
                            else
                                espaDataBlock.callStatus = "5"; // invalid destination, limit exceeded etc. would be good place to put error code 5
                                
                        }
                    }
                    catch (Exception exception)
                    {
                        AddEventLog(exception.Message, exception.ToString());
                    }

                    CallDataBlockList.Add(espaDataBlock);
                }
                else if (connectorInfo.espaStatusResponseMode == ESPAStatusResponseMode.PositiveWhenReceived)
                {
                    /* response sent when message is recived */
                    espaDataBlock.header = "2";
                    espaDataBlock.callStatus = "5"; // always send negative reply "5", and wait for  
                                                    // message result to have arrived from gatekeeper.

                    // Will reply back with the following status:
                    // "5": Submission negative, if no result has arrived yet (pending), or arrived within 
                    //		       the default delay and the result was not positive (ie. status < 200).
                    //
                    // "2": Delivery pending, if the message was "sent" within the default delay
                    //
                    // "3": Submission positive, if the message was sent withing the default delay

                    try
                    {
                         Database.MessageOutResultRecord message = database.GetMessageOutResultFromMessageDetails(espaDataBlock.messageDetails);

                        if (message != null)
                        {
                            // This mode differs from the one above. Codes up to and including 200
                            // give "2", only 201 gives "3", and every other code gives "5".
                            if (System.Convert.ToInt64(message.statusCode) <= 200)
                                espaDataBlock.callStatus = "2";
                            else if (System.Convert.ToInt64(message.statusCode) == 201)
                                espaDataBlock.callStatus = "3";
                            else
                                espaDataBlock.callStatus = "5"; // invalid destination, limit exceeded etc. would be good place to put error code 5

                        }
                    }
                    catch (Exception exception)
                    {
                        AddEventLog(exception.Message, exception.ToString());
                    }

                    CallDataBlockList.Add(espaDataBlock);
                }

                // NeverRespond queues nothing, and returning false makes the caller answer NAK.
                if (connectorInfo.espaStatusResponseMode == ESPAStatusResponseMode.NeverRespond)
                {
                    retValue = false;
                }
                else
                {
                    retValue = true;
                }
            }
            else
            {
                retValue = false;
            }

            return retValue;
        }

        /// <summary>
        /// Handles a received Messaage Out for this instance.
        /// </summary>
        /// <param name="messageOutInfo">The received message out.</param>
        void HandleMessageOut(PluginThread.MessageOutInfo messageOutInfo)
        {
            // Validation passes at once unless HTTP callbacks are enabled globally, set to post
            // message-out, and enabled on this connector.
            bool validated = !globalSettings.httpCallBacksPostMessageOut || !globalSettings.httpCallbacksEnabled || !connectorInfo.enableHttpCallBacks;

            //Check if the inserted number fits the connector format template
            messageOutInfo.to = PluginThread.GetToAddressFromTemplate(this.connectorInfo.numberTemplate, messageOutInfo.to);
            
            if (!validated)
            {
                // When the callback itself fails, its result depends on
                // httpCallBacksMessageOutResponse. The exception summary below reports the same
                // choice.
                validated = httpCallback.SendMessageOutCallback(this.moduleName, messageOutInfo, "", globalSettings.httpCallBacksMessageOutResponse, true);
                if (messageOutInfo.httpCallbackInfo != "")
                {
                    AddTraceLog(CommunicationType.Information, "");
                    AddTraceLog(CommunicationType.Information, messageOutInfo.httpCallbackInfo);
                    AddTraceLog(CommunicationType.Information, "    query:     " + messageOutInfo.httpCallbackQuery);
                    AddTraceLog(CommunicationType.Information, "    result:    " + messageOutInfo.httpCallbackResult);
                    AddTraceLog(CommunicationType.Information, "    action:    " + (validated ? "message accepted" : "message blocked"));
                }
                if (messageOutInfo.httpCallbackException != null)
                {
                    string exceptionSummary = "HTTP callback 'message_out' failed, " + (globalSettings.httpCallBacksMessageOutResponse ? "message accepted." : "message blocked.");
                    AddEventLog(exceptionSummary, messageOutInfo.httpCallbackException.ToString());
                    AddTraceLog(CommunicationType.Information, "    exception: " + exceptionSummary + " " + messageOutInfo.httpCallbackException.Message);
                }
            }

            // An empty whitelist allows every number. The whitelist is checked only when the
            // callback accepted the message.
            if (validated && connectorInfo.numberWhitelist.Length > 0)
            {
                validated = BlackWhiteList.CheckWhiteList(messageOutInfo.to, this.connectorInfo.numberWhitelist);
                if (!validated)
                {
                    AddEventLog(string.Format(Resources.GetString("InvalidDestinationNumber"), messageOutInfo.to), "");
                    AddTraceLog(CommunicationType.Information, string.Format(Resources.GetString("InvalidDestinationNumber"), messageOutInfo.to));
                }
            }

            if (validated)
            {
                AddMessageOutToList(messageOutInfo);
            }
            else
            {
                AddEventLog("ESPA 4.4.4 message_out validation error", "");
            }
        }

        /// <summary>
        /// Gets the active status and an optional status message for this protocol instance.
        /// </summary>
        public ConnectorStatusInfo GetConnectorStatus()
        {
            return this.connectorStatus;
        }

        /// <summary>
        /// Checks if a timout has happened.
        /// </summary>
        /// <param name="startTime">The start time used for time out.</param>
        /// <param name="timoutValue">The time out after which a timeout has been reached.</param>
        bool IsTimeout(ref DateTime startTime, TimeSpan timoutValue)
        {
            // Returns true once more than timoutValue has passed since startTime. If the clock was
            // set back before startTime, startTime is reset to now through the ref, so the window
            // restarts instead of never expiring.
            bool timedOut = false;
            DateTime now = DateTime.Now;

            if (now.Subtract(startTime) > timoutValue)
            {
                timedOut = true;
            }
            //If the sytem time is adjusted, reset the timeout counter
            if (DateTime.Now.Subtract(startTime) < new TimeSpan(0))
            {
                startTime = DateTime.Now;
            }

            return timedOut;
        }

        /// <summary>
        /// Retreives the message out list that has been cleared from added messages.
        /// </summary>
        /// <returns>The cleared message out list.</returns>
        public ArrayList GetMessageOutList()
        {
            // Hands the pending messages to the caller and clears the queue. Returns null, not an
            // empty list, when nothing is pending.
            ArrayList retList = null;
            if (this.messageOutList != null)
            {
                retList = new ArrayList();
                retList.AddRange(this.messageOutList);
                this.messageOutList = null;
            }
            return retList;
        }

        /// <summary>
        /// Adds a message to the Message out queue
        /// </summary>
        /// <param name="messageOut"></param>
        void AddMessageOutToList(PluginThread.MessageOutInfo messageOut)
        {
            // The list is created on first use, which keeps GetMessageOutList returning null while
            // the queue is empty.
            if (this.messageOutList == null)
                this.messageOutList = new ArrayList();

            this.messageOutList.Add(messageOut);
        }

        /// <summary>
        /// Retreives the event list from the connection that has been cleared from added events.
        /// </summary>
        /// <returns>The cleared event list.</returns>
        public ArrayList GetEventList()
        {
            return connection.GetEventList();
        }
        /// <summary>
        /// Adds a event with trace information to the event list queue.
        /// </summary>
        /// <param name="eventString">The event as a string.</param>
        /// <param name="eventTrace">The event trace as a string.</param>
        public void AddEventLog(string eventString, string eventTrace)
        {
            connection.AddEventLog(eventString, eventTrace);
        }

        /// <summary>
        /// Retreives the trace log with protocol communication.
        /// </summary>
        /// <returns>The protocol communication event log.</returns>
        public ArrayList GetTraceLogList()
        {
            return connection.GetTraceLogList();
        }

        /// <summary>
        /// Adds a communication log line to the trace log.
        /// </summary>
        /// <param name="communicationType">The type of communication the line represents.</param>
        /// <param name="communicationLog">The communication line as a string</param>
        public void AddTraceLog(CommunicationType communicationType, string communicationLog)
        {
            AddTraceLog(communicationType, "", communicationLog);
        }
        /// <summary>
        /// Adds a communication log line to the trace log including receiving IP address.
        /// </summary>
        /// <param name="communicationType">The type of communication the line represents.</param>
        /// <param name="ipNumber">The remote ip address of the communication.</param>
        /// <param name="communicationLog">The communication line as a string</param>
        public void AddTraceLog(CommunicationType communicationType, string ipNumber, string communicationLog)
        {
            connection.AddTraceLog(communicationType, ipNumber, communicationLog);
        }


        /// <summary>
        /// An ESPA data block, representing a data block sent or received over the ESPA protocol.
        /// </summary>
        class EspaDataBlock
        {
            public string masterDeviceAddress = "1";

            public string header;

            public string callAddress;
            public string displayMessage;
            public string beepCoding;
            public string callType;
            public string numberOfTransmissions;
            public string priority;

            public string callStatus;
            public string systemStatus;

            public string messageDetails = "";

            /// <summary>
            /// Extracts a complete ESPA data block string from the received data.
            /// </summary>
            /// <param name="dataBlock">The received data as a string.</param>
            /// <returns></returns>
            public static string GetDataBlockString(string dataBlock)
            {
                string dataBlockString = null;

                int soh = dataBlock.IndexOf((char)ESPA_444_SOH);
                int stx = dataBlock.IndexOf((char)ESPA_444_STX);
                int etx = dataBlock.IndexOf((char)ESPA_444_ETX);

                if (soh != -1 && stx != -1 && etx != -1 && etx > stx && stx > soh && dataBlock.Length >= etx + 2)
                {
                    dataBlockString = (string) dataBlock.Substring(soh, etx - soh + 2);
                }

                return dataBlockString;
            }

            /// <summary>
            /// Determines if a datablock string has a valid checksum.
            /// </summary>
            /// <param name="dataBlock">As string representing the datablock.</param>
            /// <returns>True if the datablock string has a valid checksum, false otherwise.</returns>
            public static bool HasValidChecksum(string dataBlock)
            {
                bool hasValidChecksum = false;

                if (dataBlock.Length > 2)
                {
                    string checksumPart;

                    // The last character is the checksum. It covers everything after SOH up to and
                    // including ETX.
                    char wantedChecksum = dataBlock[dataBlock.Length-1];
                    checksumPart = dataBlock.Substring(1, dataBlock.Length-2);

                    hasValidChecksum = EspaDataBlock.GetEspaChecksum(checksumPart) == wantedChecksum;
                }

                return hasValidChecksum;
            }

            /// <summary>
            /// Imports an ESPA data block from a string.
            /// </summary>
            /// <param name="dataBlock">The contents as a string.</param>
            /// <param name="masterDeviceAddress">The master device address.</param>
            /// <returns></returns>
            public static EspaDataBlock Import(string dataBlock, string masterDeviceAddress)
            { 
                EspaDataBlock espaDataBlock = null;

                
                int soh = dataBlock.IndexOf((char)ESPA_444_SOH);
                int stx = dataBlock.IndexOf((char)ESPA_444_STX);
                int etx = dataBlock.IndexOf((char)ESPA_444_ETX);
                
                if (soh == 0 && stx != -1 && etx == dataBlock.Length - 2 && etx > stx && stx > soh && dataBlock.Length >= 4 && EspaDataBlock.HasValidChecksum(dataBlock))
                {
                    espaDataBlock = new EspaDataBlock();

                    espaDataBlock.masterDeviceAddress = (string) masterDeviceAddress;
                    // The header is the single character right after SOH.
                    espaDataBlock.header = (string) dataBlock.Substring(1, 1);
										espaDataBlock.messageDetails = EspaDataBlock.GetSanitizedEspaString(dataBlock.Substring(stx + 1, etx - stx - 1));

                    // Empty records between consecutive RS characters are dropped. A repeated
                    // identifier keeps its last value.
                    string[] segments = dataBlock.Substring(stx + 1, etx - stx - 1).Split(new Char[] { (char)ESPA_444_RS }, StringSplitOptions.RemoveEmptyEntries);

                    foreach (string segment in segments)
                    {
                        string[] elements = segment.Split(new Char[] { (char)ESPA_444_US });

                        if (elements.Length == 2)
                        {
                            if (elements[0] == "1")
                                espaDataBlock.callAddress = (string)elements[1];
                            if (elements[0] == "2")
                                espaDataBlock.displayMessage = (string)elements[1];
                            if (elements[0] == "3")
                                espaDataBlock.beepCoding = (string)elements[1];
                            if (elements[0] == "4")
                                espaDataBlock.callType = (string)elements[1];
                            if (elements[0] == "5")
                                espaDataBlock.numberOfTransmissions = (string)elements[1];
                            if (elements[0] == "6")
                                espaDataBlock.priority = (string)elements[1];
                            if (elements[0] == "7")
                                espaDataBlock.callStatus = (string)elements[1];
                            if (elements[0] == "8")
                                espaDataBlock.systemStatus = (string)elements[1];
                        }
                    }
                }

                return espaDataBlock;
            }

            /// <summary>
            /// Returns a string representation of this ESPA data block.
            /// </summary>
            /// <returns>This espa datablock in string format.</returns>
            public override string ToString()
            {

                // A block without a header has no string form, so null is returned.
                if (header == null)
                {
                    return null;
                }

                string data = (string) (header + ESPA_444_STX);

                if (callAddress != null)
                    data = data + "1" + ESPA_444_US + callAddress + ESPA_444_RS;

                if (displayMessage != null)
                    data = data + "2" + ESPA_444_US + displayMessage + ESPA_444_RS;

                if (beepCoding != null)
                    data = data + "3" + ESPA_444_US + beepCoding + ESPA_444_RS;

                if (callType != null)
                    data = data + "4" + ESPA_444_US + callType + ESPA_444_RS;

                if (numberOfTransmissions != null)
                    data = data + "5" + ESPA_444_US + numberOfTransmissions + ESPA_444_RS;

                if (priority != null)
                    data = data + "6" + ESPA_444_US + priority + ESPA_444_RS;

                if (callStatus != null)
                    data = data + "7" + ESPA_444_US + callStatus + ESPA_444_RS;

                if (systemStatus != null)
                    data = data + "8" + ESPA_444_US + systemStatus + ESPA_444_RS;

                // The trailing RS after the last record is removed so ETX follows the last value
                // directly.
                if (data[data.Length - 1] == (char)ESPA_444_RS)
                    data = data.Substring(0, data.Length - 1);

                
                data = data + ESPA_444_ETX;
                // The checksum is computed over the header through ETX, and SOH is prepended
                // afterwards, matching what HasValidChecksum checks.
                data = data + EspaDataBlock.GetEspaChecksum(data);
                data = ESPA_444_SOH + data;

                return data;
            }

            /// <summary>
            /// Calculates a valid ESPA checksum for a given string. 
            /// </summary>
            /// <param name="espaChecksumPacket">The ESPA string data block without soh and the checksum itself.</param>
            /// <returns>The calculated checksum.</returns>
            public static char GetEspaChecksum(string espaChecksumPacket)
            {
                byte checksumData = 0;

                foreach (byte chrByte in espaChecksumPacket)
                {
                    checksumData = (byte)(checksumData ^ chrByte);
                }

                return (char)(checksumData & 0x7F);
            }


            /// <summary>
            /// Turns control characters into names like "&lt;stx&gt;" and bytes 128 to 255 into
            /// forms like "&lt;0xE9&gt;", so log text and stored message details hold no raw
            /// control codes.
            /// </summary>
            public static string GetSanitizedEspaString(string espaString)
            {
                StringBuilder sanitizedString = new StringBuilder();

                foreach (char c in espaString)
                {
                    // replace character nr. 0 - 31 and 127 by their names
                    switch (c)                    
                    {
                        case (char)0: sanitizedString.Append("<null>"); break;
                        case (char)1: sanitizedString.Append("<soh>"); break;
                        case (char)2: sanitizedString.Append("<stx>"); break;
                        case (char)3: sanitizedString.Append("<etx>"); break;
                        case (char)4: sanitizedString.Append("<eot>"); break;
                        case (char)5: sanitizedString.Append("<enq>"); break;
                        case (char)6: sanitizedString.Append("<ack>"); break;
                        case (char)7: sanitizedString.Append("<bel>"); break;
                        case (char)8: sanitizedString.Append("<bs>"); break;
                        case (char)9: sanitizedString.Append("<tab>"); break;
                        case (char)10: sanitizedString.Append("<lf>"); break;
                        case (char)11: sanitizedString.Append("<vt>"); break;
                        case (char)12: sanitizedString.Append("<ff>"); break;
                        case (char)13: sanitizedString.Append("<cr>"); break;
                        case (char)14: sanitizedString.Append("<so>"); break;
                        case (char)15: sanitizedString.Append("<si>"); break;
                        case (char)16: sanitizedString.Append("<dle>"); break;
                        case (char)17: sanitizedString.Append("<dc1>"); break;
                        case (char)18: sanitizedString.Append("<dc2>"); break;
                        case (char)19: sanitizedString.Append("<dc3>"); break;
                        case (char)20: sanitizedString.Append("<dc4>"); break;
                        case (char)21: sanitizedString.Append("<nack>"); break;
                        case (char)22: sanitizedString.Append("<syn>"); break;
                        case (char)23: sanitizedString.Append("<etb>"); break;
                        case (char)24: sanitizedString.Append("<can>"); break;
                        case (char)25: sanitizedString.Append("<em>"); break;
                        case (char)26: sanitizedString.Append("<sub>"); break;
                        case (char)27: sanitizedString.Append("<esc>"); break;
                        case (char)28: sanitizedString.Append("<fs>"); break;
                        case (char)29: sanitizedString.Append("<gs>"); break;
                        case (char)30: sanitizedString.Append("<rs>"); break;
                        case (char)31: sanitizedString.Append("<us>"); break;
                        case (char)127: sanitizedString.Append("<del>"); break;
                        default:
                            if (c > (char)127 && c <= (char)255)
                            {
                                sanitizedString.Append("<0x" + Convert.ToByte(c).ToString("X2") + ">");
                            }
                            else
                            {
                                sanitizedString.Append(c);
                            }
                            break;
                    }
                }
                return sanitizedString.ToString();
            }
        }

        enum State { Idle, MasterActive, Slave, TemporaryMaster, TemporaryMasterWaitForAck, ConnectionLost};

    }
}
