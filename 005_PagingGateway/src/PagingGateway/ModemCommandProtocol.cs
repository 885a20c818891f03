/*
 * Runs one modem-style command exchange per message, advancing one step each time StateMachine is
 * called. The owner must set Connection and MessageOut before the first call. The first step sends
 * the optional initialization string and waits for an OK; an ERROR reply or a timeout still lets
 * it continue. It then sends the message's "to" value as a command terminated by a carriage
 * return. The first non-empty reply counts as success with that reply as the status text, and no
 * reply within 10 seconds records a send error and an event. Results and events are buffered until
 * the Get* methods hand them over and clear them.
 */
using static Weldador.PluginThread;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace PagingGateway
{
    public class ModemCommandProtocol : IProtocolInterface
    {
        private enum State
        {
            Idle,
            WaitForInitResponse,
            WaitForCommandResponse,
        }

        private State state = State.Idle;

        private MessageOutInfo messageOut = null;
        private ICommunicationInterface connection = null;
        private PluginData.PagingServiceInfo pagingServiceInfo = null;

        private ArrayList messageOutResultList = null;
        private ArrayList eventList = null;

        /// <summary>
        /// Limit used for both the init wait and the command wait, measured from lastSendTime.
        /// </summary>
        TimeSpan commandTimeout = new TimeSpan(0, 0, 10);
        DateTime lastSendTime = DateTime.Now;
        string connectionResponse = "";
        string lastModemCommand = "";
        string lastModemResponse = "";

        public ModemCommandProtocol(PluginData.PagingServiceInfo pagingServiceInfo)
        {
            this.pagingServiceInfo = pagingServiceInfo;
        }

        #region IProtocolInterface Members

        public ICommunicationInterface Connection
        {
            set { connection = value; }
        }

        public MessageOutInfo MessageOut
        {
            set { this.messageOut = value; }
        }

        public Protocol.Response StateMachine()
        {
            Protocol.Response protocolResponse = Protocol.Response.Busy;
            // One line is read on every call, before the state is checked; a line that arrives
            // while Idle is read and ignored.
            connectionResponse = connection.ReceiveCommLine();

            switch (state)
            {
                case State.Idle:
                    // An empty initialization string skips the init step, and the command is sent
                    // on the first call.
                    if (pagingServiceInfo.modemInitialization.Length > 0)
                    {
                        lastModemCommand = pagingServiceInfo.modemInitialization;
                        connection.SendComm(lastModemCommand + "\r");
                        lastSendTime = DateTime.Now;
                        lastModemResponse = "";
                        state = State.WaitForInitResponse;
                    }
                    else
                    {
                        lastModemCommand = messageOut.to;
                        connection.SendComm(lastModemCommand + "\r");
                        lastSendTime = DateTime.Now;
                        lastModemResponse = "";
                        state = State.WaitForCommandResponse;
                    }
                    break;

                case State.WaitForInitResponse:
                    // An ERROR reply or a timeout is rewritten to "OK", so a failed init never
                    // aborts the message; for example, the reply "error" leads straight to sending
                    // the command.
                    if (connectionResponse.ToUpperInvariant().Trim().Contains("ERROR"))
                    {
                        connectionResponse = "OK";
                    }
                    else if (this.IsTimeout(ref lastSendTime, commandTimeout))
                    {
                        connectionResponse = "OK";
                    }
                    // The match is case-insensitive and looks for a substring, so any reply line
                    // containing "ok" ends the init wait; other lines keep waiting.
                    if (connectionResponse.ToUpperInvariant().Trim().Contains("OK"))
                    {
                        lastModemCommand = messageOut.to;
                        connection.SendComm(lastModemCommand + "\r");
                        lastSendTime = DateTime.Now;
                        lastModemResponse = "";
                        state = State.WaitForCommandResponse;
                    }
                    break;

                case State.WaitForCommandResponse:
                    // Any non-blank reply line counts as delivery, and the trimmed reply becomes
                    // the status text.
                    if (connectionResponse.Trim().Length > 0)
                    {
                        this.AddMessageOutResult(Weldador.PluginThread.STATUSCODE_SENDSUCCESS, connectionResponse.Trim(), "");
                        protocolResponse = Protocol.Response.Done;
                    }
                    else if (this.IsTimeout(ref lastSendTime, commandTimeout))
                    {
                        // The timeout text names the command that went unanswered, and
                        // lastModemResponse is passed as the error text.
                        this.AddMessageOutResult(Weldador.PluginThread.STATUSCODE_SENDERROR, string.Format(Resources.GetString("ModemCommand.Error.Timeout"), lastModemCommand), lastModemResponse);
                        string eventString = string.Format(Resources.GetString("ModemCommand.Error.Timeout"), lastModemCommand);
                        this.AddEventLog(eventString, eventString);
                        protocolResponse = Protocol.Response.Done;
                    }
                    else if (connectionResponse.Trim() != "")
                    {
                        lastModemResponse = connectionResponse.Trim();
                    }
                    break;
            }

            return protocolResponse;
        }

        /// <summary>
        /// Returns a copy of the buffered results and clears the buffer, or null when nothing has
        /// been recorded since the last call.
        /// </summary>
        public ArrayList GetMessageOutResultList(bool getDelayedResultList)
        {
            ArrayList outResultList = null;

            if (this.messageOutResultList != null)
            {
                outResultList = new ArrayList();
                outResultList.AddRange(this.messageOutResultList);
                this.messageOutResultList = null;
            }

            return outResultList;
        }

        private void AddMessageOutResult(string statusCode, string statusText, string errorText)
        {
            MessageOutResultInfo messageResult = new MessageOutResultInfo();

            // Copies the identifying fields from the current message, so MessageOut must still be
            // set when a result is recorded.
            messageResult.recordId = messageOut.recordId;
            messageResult.message = messageOut.message;
            messageResult.statusCode = statusCode;
            messageResult.statusText = statusText;
            messageResult.errorText = errorText;
            messageResult.messageType = messageOut.messageType;

            if (this.messageOutResultList == null)
            {
                this.messageOutResultList = new ArrayList();
            }

            this.messageOutResultList.Add(messageResult);
        }

        /// <summary>
        /// True only when strictly more than timoutValue has passed. With the 10 s limit, a check
        /// at 10 s is not a timeout but one at 10.5 s is. A start time in the future, after the
        /// clock moves back, is reset to now through the ref parameter.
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

        #endregion IProtocolInterface Members

        #region Log Functions

        /// <summary>
        /// Hands over the buffered events and resets the buffer, so each event is returned once;
        /// the result is null when nothing is buffered.
        /// </summary>
        public ArrayList GetEventList()
        {
            ArrayList outEventList = null;

            if (this.eventList != null)
            {
                outEventList = new ArrayList();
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

        #endregion Log Functions
    }
}
