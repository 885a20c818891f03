/*
 * Drives a modem through one paging call as a polled state machine. Each StateMachine call opens
 * the serial port if needed, reads one modem line, and moves from reset to initialization, an
 * optional service-specific initialization, dialing, and the protocol phase, then to escape and
 * hang-up. The protocol object shares the same serial connection from the constructor and reads
 * the port itself while the call is in ExecuteProtocol. During setup, errors and timeouts are
 * logged as events and treated as OK so the sequence keeps moving; dial failures add a send-error
 * result for the current message. Results, events and trace lines build up in lists that the Get
 * methods hand over and clear, merged with the protocol's own lists.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using static PagingGateway.PluginData;
using Weldador;
using System.Collections;

namespace PagingGateway
{
    /// <summary>
    /// Modem communication class.
    /// </summary>
    public class ModemConnection : ILineInterface
    {
        #region Types
        
        /// <summary>
        /// Each value names what the next StateMachine call acts on. Idle is zero, so a new
        /// instance starts there, and a port that has just opened is forced back to Idle.
        /// </summary>
        private enum State
        {
            Idle = 0,
            WaitForResetResponse,
            WaitForInitResponse,
            WaitForExtraInitResponse,
            WaitForDialResponse,
            ExecuteProtocol,
            Hangup,
            Escape,
            WaitForEscapeResponse,
            WaitForHangupResponse,
            WaitForClosePort
        }

        #endregion

        #region Private variables

        /// <summary>
        /// Current step of the call, read and advanced only by StateMachine.
        /// </summary>
        State state;

        SerialCommunication serialCommunication = new SerialCommunication();
        PagingServiceInfo pagingServiceInfo;

        /// <summary>
        /// The command whose answer is awaited, kept so that error and timeout events can name it.
        /// </summary>
        string lastModemCommand = "";
        /// <summary>
        /// Start of the current wait for a response. Every send resets it, and IsTimeout measures
        /// elapsed time from it and may move it forward.
        /// </summary>
        DateTime lastSendTime = DateTime.Now;

        /// <summary>
        /// Timeouts: 10 seconds for ordinary AT command replies, 60 seconds for the dial result,
        /// and 1.5 seconds of silence after the escape sequence.
        /// </summary>
        TimeSpan modemTimeout = new TimeSpan(0, 0, 10);
        TimeSpan dialTimeout = new TimeSpan(0, 0, 60);
        TimeSpan escapeTimeout = new TimeSpan(0, 0, 0, 0, 1500);

        IProtocolInterface protocol;

        Weldador.PluginThread.MessageOutInfo messageOut;

        /// <summary>
        /// The result, event and trace lists stay null until their first entry. Each Get method
        /// returns its list's contents and sets it back to null, so every entry is handed out once.
        /// </summary>
        ArrayList messageOutResultList = null;
        ArrayList messageOutResponseList = new ArrayList();
        ArrayList eventList = null;

        ArrayList traceLogList = null;

        /// <summary>
        /// Port name given to OpenPort and shown in the status text.
        /// </summary>
        string connectionString = "";
        string modemReset = "";
        string modemInitialization = "";

        string statusText = "";

        #endregion

        #region Public methods

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="connectionProperties"></param>
        /// <param name="protocol"></param>
        public ModemConnection(ConnectionProperties connectionProperties, IProtocolInterface protocol)
        {
            // Reset and initialization strings come from the connection, while pagingServiceInfo
            // supplies the optional extra initialization and the number to dial.
            pagingServiceInfo = connectionProperties.pagingServiceInfo;
            connectionString = connectionProperties.connectionString;
            modemReset = connectionProperties.modemReset;
            modemInitialization = connectionProperties.modemInitialization;
            this.protocol = protocol;
            // The protocol writes and reads through the same serial object, so the modem link set
            // up here is the one it talks over after CONNECT.
            protocol.Connection = serialCommunication;
        }

        /// <summary>
        /// Closes the serial port of the current connection.
        /// </summary>
        public void Close()
        {
            // Closes only the port; state and queued lists are left as they are.
            serialCommunication.ClosePort();
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Sets the message to be sent by modem communication
        /// </summary>
        public Weldador.PluginThread.MessageOutInfo MessageOut
        {
            set
            {
                messageOut = value;
                // Forwarded so the protocol knows what to transmit, while the local copy is used
                // to label send-error results.
                protocol.MessageOut = messageOut;
            }
        }

        /// <summary>
        /// Last progress text set by StateMachine, such as initializing, dialing or connected.
        /// </summary>
        public string StatusText
        {
            get
            {
                return statusText;
            }
        }

        #endregion
        #region ILineInterface Members

        /// <summary>
        /// Executes statemachine
        /// </summary>
        public Protocol.Response StateMachine()
        {
            // Busy tells the caller to poll again. Done means the call has ended or the port could
            // not be opened, and GetNextBatchCall is passed through from the protocol.
            Protocol.Response protocolResult = Protocol.Response.Busy;
            string modemResult = "";

            if (!serialCommunication.IsPortOpen)
            {
                statusText = "Initializing modem on " + connectionString + "...";

                // In WaitForClosePort a closed port counts as finished, so no reopen is attempted.
                if (state == State.WaitForClosePort)
                {
                    protocolResult = Protocol.Response.Done;
                    protocol = null;
                }
                else
                {
                    // After a successful open, the state goes back to Idle so the modem is reset
                    // before anything else is sent. If the open fails, the else branch near the
                    // end reports the error.
                    serialCommunication.OpenPort(connectionString);

                    if (serialCommunication.IsPortOpen)
                    {
                        state = State.Idle;
                    }
                }
            }

            if (serialCommunication.IsPortOpen)
            {
                // While the protocol runs it reads the port itself, so this line is not consumed
                // here and stays available to it.
                if (state != State.ExecuteProtocol)
                {
                    modemResult = serialCommunication.ReceiveCommLine();
                }

                if (state == State.Idle)
                {
                    lastModemCommand = modemReset;
                    serialCommunication.SendComm(lastModemCommand + "\r");
                    lastSendTime = DateTime.Now;
                    state = State.WaitForResetResponse;
                }
                else if (state == State.WaitForResetResponse)
                {
                    // An ERROR reply or 10 seconds of silence are both logged and then forced to
                    // "OK", so the init string is still sent. An empty line before the timeout
                    // matches nothing, and the state waits for the next poll.
                    if (modemResult.ToUpperInvariant().Trim().Contains("ERROR"))
                    {
                        string tmpTraceString = String.Format(Resources.GetString("Modem.Error"), lastModemCommand, modemResult);
                        AddEventLog(tmpTraceString, tmpTraceString);
                        modemResult = "OK";
                    }
                    else if (IsTimeout(ref lastSendTime, modemTimeout))
                    {
                        string tmpTraceString = String.Format(Resources.GetString("Modem.Error.Timeout"), lastModemCommand);
                        AddEventLog(tmpTraceString, tmpTraceString);
                        // No response; Try to continue anyway...
                        modemResult = "OK";
                    }

                    // Contains is a substring test, so any line holding "OK" is accepted as the
                    // reset reply.
                    if (modemResult.ToUpperInvariant().Trim().Contains("OK"))
                    {
                        lastModemCommand = modemInitialization;
                        serialCommunication.SendComm(lastModemCommand + "\r");
                        lastSendTime = DateTime.Now;

                        state = State.WaitForInitResponse;
                    }
                }
                else if (state == State.WaitForInitResponse)
                {
                    if (modemResult.ToUpperInvariant().Trim().Contains("ERROR"))
                    {
                        string tmpTraceString = String.Format(Resources.GetString("Modem.Error"), lastModemCommand, modemResult);
                        AddEventLog(tmpTraceString, tmpTraceString);
                        modemResult = "OK";
                    }
                    else if (IsTimeout(ref lastSendTime, modemTimeout))
                    {
                        string tmpTraceString = String.Format(Resources.GetString("Modem.Error.Timeout"), lastModemCommand);
                        AddEventLog(tmpTraceString, tmpTraceString);
                        // No response; Try to continue anyway...
                        modemResult = "OK";
                    }

                    if (modemResult.ToUpperInvariant().Trim().Contains("OK"))
                    {
                        // The service-specific string is sent only when it is non-empty. Otherwise
                        // the call skips straight to tone dialing with ATDT and the access number.
                        if (pagingServiceInfo.modemInitialization.Length > 0)
                        {
                            lastModemCommand = pagingServiceInfo.modemInitialization;
                            serialCommunication.SendComm(lastModemCommand + "\r");
                            lastSendTime = DateTime.Now;
                            
                            state = State.WaitForExtraInitResponse;
                        }
                        else
                        {
                            lastModemCommand = "ATDT" + pagingServiceInfo.accessNumber;
                            serialCommunication.SendComm(lastModemCommand + "\r");
                            lastSendTime = DateTime.Now;

                            statusText = "Dialing number " + pagingServiceInfo.accessNumber + "...";
                            state = State.WaitForDialResponse;
                        }
                    }
                }
                else if (state == State.WaitForExtraInitResponse)
                {
                    // Handles the extra init reply the same way as the earlier steps: an error or
                    // timeout is logged and treated as OK, so dialing still follows.
                    if (modemResult.ToUpperInvariant().Trim().Contains("ERROR"))
                    {
                        string tmpTraceString = String.Format(Resources.GetString("Modem.Error"), lastModemCommand, modemResult);
                        AddEventLog(tmpTraceString, tmpTraceString);
                        modemResult = "OK";
                    }
                    else if (IsTimeout(ref lastSendTime, modemTimeout))
                    {
                        string tmpTraceString = String.Format(Resources.GetString("Modem.Error.Timeout"), lastModemCommand);
                        AddEventLog(tmpTraceString, tmpTraceString);
                        // No response; Try to continue anyway...
                        modemResult = "OK";
                    }

                    if (modemResult.ToUpperInvariant().Trim().Contains("OK"))
                    {
                        lastModemCommand = "ATDT" + pagingServiceInfo.accessNumber.Trim();
                        serialCommunication.SendComm(lastModemCommand + "\r");
                        lastSendTime = DateTime.Now;
                        statusText = "Dialing number " + pagingServiceInfo.accessNumber + "...";
                        state = State.WaitForDialResponse;
                    }
                }
                else if (state == State.WaitForDialResponse)
                {
                    // Respond on following results of ATD command:
                    // Error
                    // Busy
                    // NoCarrier
                    // NoDialTone
                    // Connect
                    // For these results, disconnect before reporting progress and/or result
                    if (modemResult.ToUpperInvariant().Trim().Contains("ERROR") ||
                        modemResult.ToUpperInvariant().Trim().Contains("BUSY") ||
                        modemResult.ToUpperInvariant().Trim().Contains("NO CARRIER") ||
                        modemResult.ToUpperInvariant().Trim().Contains("NO DIALTONE"))
                    {
                        // These replies end the dial attempt, with the modem back in command mode.
                        // The message gets a send-error result that quotes the reply, and ATH0 is
                        // sent directly without escaping.
                        this.AddMessageOutResult(Weldador.PluginThread.STATUSCODE_SENDERROR, String.Format(Resources.GetString("Modem.StatusError.DialResponse"), modemResult));
                        lastModemCommand = "ATH0";
                        serialCommunication.SendComm(lastModemCommand + "\r");
                        lastSendTime = DateTime.Now;

                        state = State.WaitForHangupResponse;
                    }
                    else if (IsTimeout(ref lastSendTime, dialTimeout))
                    {
                        // Otherwise disconnect if the modem timed-out
                        AddMessageOutResult(Weldador.PluginThread.STATUSCODE_SENDERROR, Resources.GetString("Modem.StatusError.DialTimoutError"));

                        string tmpTraceString = String.Format(Resources.GetString("Modem.Error.Timeout"), lastModemCommand);
                        AddEventLog(tmpTraceString, tmpTraceString);

                        state = State.Escape;
                    }
                    else if (modemResult.ToUpperInvariant().Trim().Contains("CONNECT"))
                    {
                        statusText = "Connected to " + pagingServiceInfo.accessNumber;
                        // From the next poll on, the protocol drives the line and this method
                        // stops reading modem replies.
                        state = State.ExecuteProtocol;
                    }
                }
                else if (state == State.ExecuteProtocol)
                {
                    // Busy and other protocol results keep the connection in ExecuteProtocol.
                    switch (protocol.StateMachine())
                    {
                        case Protocol.Response.GetNextBatchCall:
                            // Clearing messageOut stops later errors from being charged to the
                            // message just finished. The caller receives GetNextBatchCall and can
                            // set the next message through MessageOut while the call stays up.
                            messageOut = null;
                            protocolResult = Protocol.Response.GetNextBatchCall;
                            break;
                        case Protocol.Response.Done:
                            state = State.Escape;
                            break;
                    }
                }
                else if (state == State.Escape)
                {
                    // If the carrier was already lost (NO CARRIER read on this poll), the port is
                    // closed and the call ends without escape or hang-up.
                    if (modemResult.ToUpperInvariant().Trim().Contains("NO CARRIER"))
                    {
                        serialCommunication.ClosePort();
                        protocolResult = Protocol.Response.Done;
                    }
                    else
                    {
                        lastModemCommand = "+++";
                        //Time-Out; wait 1500 ms before sending command
                        System.Threading.Thread.Sleep(1500);
                        // "+++" is sent without a carriage return. The modem accepts it only
                        // between silent guard periods, which the sleep above and the
                        // escapeTimeout wait provide.
                        serialCommunication.SendComm(lastModemCommand);
                        lastSendTime = DateTime.Now;

                        state = State.WaitForEscapeResponse;
                    }
                }
                else if (state == State.WaitForEscapeResponse)
                {
                    // After the escape, NO CARRIER ends the call at once. An ERROR reply, or 1.5
                    // seconds with nothing read, is treated as OK, and ATH0 follows. Only the
                    // ERROR case is logged.
                    if (modemResult.ToUpperInvariant().Trim().Contains("NO CARRIER"))
                    {
                        serialCommunication.ClosePort();
                        protocolResult = Protocol.Response.Done;
                    }
                    else if (modemResult.ToUpperInvariant().Trim().Contains("ERROR"))
                    {


                        string tmpTraceString = String.Format(Resources.GetString("Modem.Error"), lastModemCommand, modemResult);
                        AddEventLog(tmpTraceString, tmpTraceString);
                        modemResult = "OK";
                    }
                    else if (IsTimeout(ref lastSendTime, escapeTimeout))
                    {
                        modemResult = "OK";
                    }

                    if (modemResult.ToUpperInvariant().Trim().Contains("OK"))
                    {
                        lastModemCommand = "ATH0";
                        serialCommunication.SendComm(lastModemCommand + "\r");
                        lastSendTime = DateTime.Now;

                        state = State.WaitForHangupResponse;
                    }
                }
                else if (state == State.WaitForHangupResponse)
                {
                    // An error, a timeout or OK all lead to closing the port and returning Done,
                    // so hang-up cannot stall the call.
                    if (modemResult.ToUpperInvariant().Trim().Contains("ERROR"))
                    {
                        string tmpTraceString = String.Format(Resources.GetString("Modem.Error"), lastModemCommand, modemResult);
                        AddEventLog(tmpTraceString, tmpTraceString);
                        modemResult = "OK";
                    }
                    else if (IsTimeout(ref lastSendTime, modemTimeout))
                    {
                        string tmpTraceString = String.Format(Resources.GetString("Modem.Error.Timeout"), lastModemCommand);
                        AddEventLog(tmpTraceString, tmpTraceString);
                        // No response; Try to continue anyway...
                        modemResult = "OK";
                    }

                    if (modemResult.ToUpperInvariant().Trim().Contains("OK"))
                    {
                        serialCommunication.ClosePort();
                        protocolResult = Protocol.Response.Done;
                    }
                }

            }
            else
            {
                // The port could not be opened. The current message gets a send-error result with
                // the serial layer's last log text, the same text is logged as an event, and the
                // call ends.
                AddMessageOutResult(Weldador.PluginThread.STATUSCODE_SENDERROR, string.Format(Resources.GetString("StatusText.Error"), serialCommunication.LastLogString));
                protocolResult = Protocol.Response.Done;
                AddEventLog(serialCommunication.LastLogString, serialCommunication.LastLogString);
            }

            // All lines the serial layer has recorded since the last poll, including protocol
            // traffic, are moved into the trace list on every call.
            CommunicationLine communicationLine = serialCommunication.GetCommunicationLine();
            while (communicationLine != null)
            {
                AddTraceLog(communicationLine);
                communicationLine = serialCommunication.GetCommunicationLine();
            }

            return protocolResult;
        }

        /// <summary>
        /// Gets the results of the messages sent by modem communication
        /// </summary>
        public ArrayList GetMessageOutResultList(bool getDelayedResultList)
        {
            // The protocol's results come first and this line's own results are added after them.
            // The flag affects only the protocol's list. The return is null when neither side has
            // anything.
            ArrayList tmpArray = null;
            tmpArray = protocol.GetMessageOutResultList(getDelayedResultList);

            if (messageOutResultList != null)
            {
                if (tmpArray == null)
                {
                    tmpArray = new ArrayList();
                }
                // The local list is cleared after copying, so each result is reported once.
                tmpArray.AddRange(messageOutResultList);
                messageOutResultList = null;
            }
            return tmpArray;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Adds a message out to MessageOutResult list
        /// </summary>
        /// <param name="statusCode">The status code</param>
        /// <param name="statusText">The status text message</param>
        private void AddMessageOutResult(string statusCode, string statusText)
        {
            // A line that lost its port between batch messages has no message to report.
            if (messageOut == null)
            {
                return;
            }
            // The record id, message text and type are taken from the current message, so the
            // result matches the record being sent.
            Weldador.PluginThread.MessageOutResultInfo tmpMessageOutResult = new Weldador.PluginThread.MessageOutResultInfo();
            tmpMessageOutResult.recordId = messageOut.recordId;
            tmpMessageOutResult.message = messageOut.message;
            tmpMessageOutResult.statusCode = statusCode;
            tmpMessageOutResult.statusText = statusText;
            tmpMessageOutResult.messageType = messageOut.messageType;

            if (messageOutResultList == null)
            {
                messageOutResultList = new ArrayList();
            }
            messageOutResultList.Add(tmpMessageOutResult);
        }

        /// <summary>
        /// Returns true once more than timoutValue has passed since startTime. For example, with a
        /// start at 10:00:00 and a 10-second limit, a poll at 10:00:11 returns true.
        /// </summary>
        private bool IsTimeout(ref DateTime startTime, TimeSpan timoutValue)
        {
            bool isTimeout = false;
            DateTime endTime;
            endTime = DateTime.Now;
            if (endTime.Subtract(startTime) > timoutValue)
            {
                isTimeout = true;
            }

            // If the clock has moved back to before startTime, the start is reset to now so the
            // full timeout starts again. For example, a start at 10:00:05 seen at 10:00:00 becomes
            // 10:00:00 and expires after 10:00:10. That is why startTime is passed by ref.
            if (DateTime.Now.Subtract(startTime) < new TimeSpan(0))
            {
                startTime = DateTime.Now;
            }
            return (isTimeout);
        }

        #endregion

        #region Protocol event list

        /// <summary>
        /// Gets queued events
        /// </summary>
        public ArrayList GetEventList()
        {
            ArrayList tmpArray = null;
            // Same merge rule as the result list: protocol events first, then this line's own
            // events, which are cleared once copied. Null means there are none.
            tmpArray = protocol.GetEventList();


            if (eventList != null)
            {
                if (tmpArray == null)
                {
                    tmpArray = new ArrayList();
                }
                tmpArray.AddRange(eventList);
                eventList = null;
            }

            return tmpArray;
        }

        /// <summary>
        /// Adds an event log entry from the connection.
        /// </summary>
        /// <param name="eventString"></param>
        /// <param name="eventTrace"></param>
        private void AddEventLog(string eventString, string eventTrace)
        {
            // Every shown caller passes the same text as both the event string and its trace.
            ProtocolEvent eventLog = new ProtocolEvent();
            eventLog.eventString = eventString;
            eventLog.eventTrace = eventTrace;

            if (eventList == null)
            {
                eventList = new ArrayList();
            }
            eventList.Add(eventLog);
        }

        #endregion

        #region Protocol trace log list

        /// <summary>
        /// Gets queued trace logs
        /// </summary>
        public ArrayList GetTraceLogList()
        {
            // Returns only this line's trace lines, gathered from the serial layer in
            // StateMachine, and clears them. The return is null if no trace lines were gathered
            // since the last call.
            ArrayList tmpArray = null;

            if (traceLogList != null)
            {
                if (tmpArray == null)
                {
                    tmpArray = new ArrayList();
                }
                tmpArray.AddRange(traceLogList);
                traceLogList = null;
            }

            return tmpArray;
        }

        /// <summary>
        /// Creates the list on first use, so GetTraceLogList can signal "nothing new" with null.
        /// </summary>
        private void AddTraceLog(CommunicationLine communicationLine)
        {
            if (traceLogList == null)
            {
                traceLogList = new ArrayList();
            }
            traceLogList.Add(communicationLine);
        }

        #endregion

    }
}
