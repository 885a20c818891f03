/*
 * Runs a paging job over a network connection by pairing one IpCommunication channel with a
 * protocol object that talks through that same channel. The owner calls StateMachine repeatedly.
 * The first call opens the port from the connection string, and later calls hand one protocol step
 * per tick to the protocol. Busy means call again, GetNextBatchCall asks for the next message, and
 * Done ends the line. Open or link failures become a send-error result plus an event. Every
 * received communication line is drained into a trace buffer. The Get* methods hand over the
 * buffered lists, merged with the protocol's, and clear them.
 */
using static Weldador.PluginThread;
using System;
using System.Collections;
using System.Collections.Generic;

namespace PagingGateway
{
    public class IpConnection : ILineInterface
    {
        private enum State
        {
            Idle,
            ExecuteProtocol,
        }

        /// <summary>
        /// Starts Idle and moves to ExecuteProtocol once OpenPort succeeds; nothing in this class
        /// sets it back to Idle.
        /// </summary>
        private State state = State.Idle;
        /// <summary>
        /// The one channel both this line and the protocol use; the constructor hands it to the
        /// protocol, so the protocol reads and writes on the port opened here.
        /// </summary>
        private IpCommunication ipCommunication = new IpCommunication();
        private PluginData.PagingServiceInfo pagingServiceInfo = null;
        private IProtocolInterface protocol = null;
        private DateTime lastSendTime = DateTime.Now;
        /// <summary>
        /// Stays null until the first local failure is recorded; GetMessageOutResultList hands the
        /// entries over and resets the field to null.
        /// </summary>
        private ArrayList messageOutResultList = null;
        private MessageOutInfo messageOut = null;
        /// <summary>
        /// Events raised by the line itself, kept separately from the protocol's until GetEventList
        /// merges the two.
        /// </summary>
        private ArrayList eventList = null;
        /// <summary>
        /// Received communication lines collected by StateMachine and returned, then cleared, by
        /// GetTraceLogList.
        /// </summary>
        private ArrayList traceLogList = null;

        TimeSpan modemTimeout = new TimeSpan(0,0,10);
        TimeSpan dialTimeout = new TimeSpan(0,0,60);
        TimeSpan escapeTimeout = new TimeSpan(0,0,0,0,1500);
        ArrayList messageOutResponseList = new ArrayList();
        string connectionString = "";
        string statusText = "";

        public IpConnection(ConnectionProperties connectionProperties, IProtocolInterface protocol)
        {
            this.pagingServiceInfo = connectionProperties.pagingServiceInfo;
            this.connectionString = connectionProperties.connectionString;

            // Ensures the string holds at least one colon before OpenPort sees it: "pager01"
            // becomes "pager01:", while "pager01:5000" is left as it is.
            if (!this.connectionString.Contains(":"))
            {
                this.connectionString += ":";
            }

            this.protocol = protocol;
            this.protocol.Connection = this.ipCommunication;
        }

        #region ILineInterface Members

        public void Close()
        {
            this.ipCommunication.ClosePort();
        }

        public MessageOutInfo MessageOut
        {
            set
            {
                this.messageOut = value;
                // Forwarded at once so the protocol works on the same message this line reports
                // failures for.
                this.protocol.MessageOut = this.messageOut;
            }
        }

        public string StatusText
        {
            get { return statusText; }
        }

        public Protocol.Response StateMachine()
        {
            // Any tick that neither fails nor gets a GetNextBatchCall or Done from the protocol
            // returns Busy, so the owner keeps calling.
            Protocol.Response protocolResponse = Protocol.Response.Busy;

            switch (state)
            {
                case State.Idle:
                    this.ipCommunication.OpenPort(this.connectionString);

                    if (this.ipCommunication.IsPortOpen)
                    {
                        this.state = State.ExecuteProtocol;
                    }
                    else
                    {
                        // The open failed, so the current message (if any) is failed with the
                        // channel's last log text, the port is closed, and the line reports Done.
                        this.AddMessageOutResult(Weldador.PluginThread.STATUSCODE_SENDERROR, string.Format(Resources.GetString("StatusText.Error"), this.ipCommunication.LastLogString));
                        this.ipCommunication.ClosePort();
                        protocolResponse = Protocol.Response.Done;
                        this.AddEventLog(this.ipCommunication.LastLogString, this.ipCommunication.LastLogString);
                    }
                    break;

                case State.ExecuteProtocol:
                    // The protocol keeps running while data is still buffered even after the port
                    // has closed, so a final reply that arrived before the close is still
                    // processed.
                    if (this.ipCommunication.IsPortOpen ||
                        this.ipCommunication.IsDataAvailable)
                    {
                        switch (this.protocol.StateMachine())
                        {
                            case Protocol.Response.GetNextBatchCall:
                                // The finished message is dropped here so that a later port loss,
                                // before the owner sets the next message, records no result for
                                // it.
                                this.messageOut = null;
                                protocolResponse = Protocol.Response.GetNextBatchCall;
                                break;

                            case Protocol.Response.Done:
                                this.ipCommunication.ClosePort();
                                protocolResponse = Protocol.Response.Done;
                                break;
                        }
                    }
                    else
                    {
                        this.AddMessageOutResult(Weldador.PluginThread.STATUSCODE_SENDERROR, string.Format(Resources.GetString("StatusText.Error"), this.ipCommunication.LastLogString));
                        this.ipCommunication.ClosePort();
                        protocolResponse = Protocol.Response.Done;
                        this.AddEventLog(this.ipCommunication.LastLogString, this.ipCommunication.LastLogString);
                    }
                    break;
            }

            // Runs on every tick, whatever the state, so that the trace log holds every line
            // exchanged up to this call.
            CommunicationLine commLine = this.ipCommunication.GetCommunicationLine();

            while (commLine != null)
            {
                this.AddTraceLog(commLine);
                commLine = this.ipCommunication.GetCommunicationLine();
            }

            return protocolResponse;
        }

        public ArrayList GetMessageOutResultList(bool getDelayedResultList)
        {
            ArrayList outResultList = null;

            outResultList = this.protocol.GetMessageOutResultList(getDelayedResultList);

            if (this.messageOutResultList != null)
            {
                if (outResultList == null)
                {
                    outResultList = new ArrayList();
                }
                // Local failure results are appended after the protocol's own results; the method
                // returns null when neither side has anything.
                outResultList.AddRange(this.messageOutResultList);
                this.messageOutResultList = null;
            }

            return outResultList;
        }

        private void AddMessageOutResult(string statusCode, string statusText)
        {
            // A line that lost its port between batch messages has no message to report.
            if (messageOut == null)
            {
                return;
            }
            MessageOutResultInfo messageResult = new MessageOutResultInfo();

            messageResult.recordId = messageOut.recordId;
            messageResult.message = messageOut.message;
            messageResult.statusCode = statusCode;
            messageResult.statusText = statusText;
            messageResult.messageType = messageOut.messageType;

            if (this.messageOutResultList == null)
            {
                this.messageOutResultList = new ArrayList();
            }

            this.messageOutResultList.Add(messageResult);
        }

        /// <summary>
        /// Returns true only when strictly more than timoutValue has passed; with a 10 s limit, 10
        /// s elapsed is not a timeout but 10.5 s is. If the clock has moved back so that startTime
        /// lies in the future, startTime is reset to now, so the wait restarts.
        /// </summary>
        private bool IsTimeout(ref DateTime startTime, TimeSpan timoutValue)
        {
            bool isTimeout = false;
            DateTime now = DateTime.Now;

            if (now.Subtract(startTime) > timoutValue)
            {
                isTimeout = true;
            }

            if (DateTime.Now.Subtract(startTime) < new TimeSpan(0, 0, 0))
            {
                startTime = DateTime.Now;
            }

            return isTimeout;
        }

        #endregion ILineInterface Members

        #region Log Functions

        public ArrayList GetEventList()
        {
            ArrayList outEventList = null;
            // The protocol's events come first, followed by this line's own events; the result is
            // null when both are empty.
            outEventList = this.protocol.GetEventList();

            if (this.eventList != null)
            {
                if (outEventList == null)
                {
                    outEventList = new ArrayList();
                }
                outEventList.AddRange(this.eventList);
                this.eventList = null;
            }

            return outEventList;
        }

        private void AddEventLog(string eventString, string eventTrace)
        {
            ProtocolEvent eventLog = new ProtocolEvent();

            eventLog.eventString = eventString;
            eventLog.eventTrace = eventTrace;

            if (this.eventList == null)
            {
                this.eventList = new ArrayList();
            }

            this.eventList.Add(eventLog);
        }

        public ArrayList GetTraceLogList()
        {
            ArrayList outTraceLogList = null;

            // Copies the buffered lines and resets the buffer, so each line is returned once; the
            // result is null when nothing arrived since the last call.
            if (this.traceLogList != null)
            {
                if (outTraceLogList == null)
                {
                    outTraceLogList = new ArrayList();
                }
                outTraceLogList.AddRange(this.traceLogList);
                this.traceLogList = null;
            }

            return outTraceLogList;
        }

        private void AddTraceLog(CommunicationLine communicationLine)
        {
            if (this.traceLogList == null)
            {
                this.traceLogList = new ArrayList();
            }

            this.traceLogList.Add(communicationLine);
        }

        #endregion Log Functions
    }
}
